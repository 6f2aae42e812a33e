/*
 * Library maps one row of the library table, a path owned by a user, to an object and back. Fill
 * reads id, Path and IdUser by index in the order GetColumns lists them. GetValues writes values
 * in that same order, optionally without the id for inserts. The id stays -1 until SetIdLibrary
 * stores the database key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataSql
{
    [Serializable]
    public class Library : MotherSqlClass
    {
        public string Path;
        public int IdUser;

        //parameters of Request constant
        public const string TABLE_NAME = "library";
        public const string ID_LIBRARY = "library.id";
        public const string PATH = "library.path";
        public const string ID_USER = "library.id_User";

        //fields and properties
        private static readonly int mFieldsAndPropertiesCount;
        [SerializeField]
        private int mId;
        public int Id
        {
            get { return mId; }
            private set { mId = value; }
        }

        static Library()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Library>();
        }

        public Library()
        {
            Id = -1;

        }

        /// <summary>
        /// Copies Id too, so the copy keeps pointing at the same row.
        /// </summary>
        public Library(Library copy)
        {
            Id = copy.Id;
            Path = copy.Path;
            IdUser= copy.IdUser;
        }

        /// <summary>
        /// Only a -1 id is replaced, so the first assigned key sticks; SetIdLibrary(4) on an object
        /// whose id is 9 has no effect.
        /// </summary>
        public void SetIdLibrary(int newId)
        {
            if (Id == -1)
                Id = newId;
        }

        public Library(List<string> listArg)
        {
            Fill(listArg);
        }

        public Library(string path, int idUser)
        {
            Id = -1;
            Path = path;
            IdUser = idUser;        
        }

        /// <summary>
        /// Throws ArgumentException for null or for a list shorter than the reflected member count;
        /// index 2 is always read as IdUser, so a row in another column order would fill the wrong
        /// fields.
        /// </summary>
        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            Convert.StringToInt(listArg[0], out mId);
            Path = listArg[1];
            Convert.StringToInt(listArg[2], out IdUser);
        }



        public override string ToString()
        {
            return "Id: " + Id + ", Path:" + Path + ", IdUser: " + IdUser;
        }
        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Library in Sql 
                values.Add(Id.ToString());

            values.Add(Path);
            values.Add(IdUser.ToString());

            return values;
        }
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Library in Sql 
                values.Add(ID_LIBRARY);
            values.Add(PATH);
            values.Add(ID_USER);

            return values;
        }
        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Filters on the current user's Data.Id, so DataManager.Get.CurrentUser must be set up
            // before this is called.
            request.Condition = Library.ID_USER + "=" + DataManager.Get.CurrentUser.Data.Id;

            return request;
        }
    }

}
