/*
 * Category maps one row of the category table to an object and back. Fill reads a row list by
 * position. GetColumns and GetValues produce column names and values in that same order, so entry
 * i of one lines up with entry i of the other. An Id of -1 marks an object not yet stored, and
 * SetIdCategory replaces it only once. GetDefaultSelectRequest builds a select over all columns,
 * limited to the rows of the current user.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace DataSql
{
    [Serializable]
    public class Category : MotherSqlClass
    {
        public string Name;
        public int IdUser;

        //parameters of Request constant
        public const string TABLE_NAME = "category";
        public const string ID_CATEGORY = "category.id";
        public const string NAME = "category.name";
        public const string ID_USER = "category.id_User";

        //fields and properties
        private static readonly int mFieldsAndPropertiesCount;
        /// <summary>
        /// Serialized backing field for the privately set Id; Fill writes it directly because a
        /// property cannot be passed as an out argument.
        /// </summary>
        [SerializeField]
        private int mId;
        public int Id
        {
            get { return mId; }
            private set { mId = value; }
        }

        static Category()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Category>();
        }

        public Category()
        {
            Id = -1;

        }

        public Category(Category copy)
        {
            Id = copy.Id;
            Name = copy.Name;
            IdUser = copy.IdUser;
        }

        /// <summary>
        /// Sets the id only while it is still -1, so the first key assigned after an insert sticks;
        /// for example Id -1 then SetIdCategory(12) gives 12, and a later call with 15 keeps 12.
        /// </summary>
        public void SetIdCategory(int newId)
        {
            if (Id == -1)
                Id = newId;
        }

        public Category(List<string> listArg)
        {
            Fill(listArg);
        }

        public Category(string name, int idUser)
        {
            Id = -1;
            Name = name;
            IdUser = idUser;        
        }

        /// <summary>
        /// Reads index 0 as the id, 1 as Name and 2 as IdUser, the order GetColumns uses; null or a
        /// list shorter than the reflected member count throws ArgumentException, while extra
        /// entries are ignored.
        /// </summary>
        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            Convert.StringToInt(listArg[0], out mId);
            Name = listArg[1];
            Convert.StringToInt(listArg[2], out IdUser);
        }



        public override string ToString()
        {
            return "Id: " + Id + ", Name:" + Name + ", IdUser: " + IdUser;
        }
        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Category in Sql 
                values.Add(Id.ToString());

            values.Add(Name);
            values.Add(IdUser.ToString());

            return values;
        }
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Category in Sql 
                values.Add(ID_CATEGORY);
            values.Add(NAME);
            values.Add(ID_USER);

            return values;
        }
        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // DataManager.Get.CurrentUser must be set before this call, since its Data.Id is read
            // to filter the rows.
            request.Condition = Category.ID_USER + "=" + DataManager.Get.CurrentUser.Data.Id;

            return request;
        }
    }

}
