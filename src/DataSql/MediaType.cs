/*
 * MediaType maps a row of the typemedia table, an id and a name held as the eMediaType enum, to an
 * object and back. Both the list constructor and Fill parse index 0 as the id and upper-case index
 * 1 before turning it into the enum. GetValues writes the enum name back in the order GetColumns
 * gives. Its select request has no condition, so every type row is read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace DataSql
{
    [Serializable]
    public class MediaType : MotherSqlClass
    {
        public eMediaType Name;

        //parameters of Request constant
        public const string TABLE_NAME = "typemedia";
        public const string ID_MEDIATYPE = "typemedia.id";
        public const string NAME = "typemedia.name";


        //fields and properties
        private static readonly int mFieldsAndPropertiesCount;
        [SerializeField]
        private int mId;
        public int Id
        {
            get { return mId; }
            private set { mId = value; }
        }

        static MediaType()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<MediaType>();
        }

        public MediaType()
        {
            Id = -1;
        }

        /// <summary>
        /// JSon import of medias, transform string in enum eMediaType
        /// </summary>
        /// <param name="listArg"></param>
        public MediaType(List<string> listArg)
        {
            // Repeats the checks and parsing of Fill instead of calling it, so a change to one
            // must be made in the other as well.
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            Convert.StringToInt(listArg[0], out mId);
            // The name is upper-cased before StringToEnum parses it into Name.
            Convert.StringToEnum<eMediaType>(listArg[1].ToUpper(), out Name);
        }

        /// <summary>
        /// Replaces the id only while it is -1, so a type read from a row keeps its stored key.
        /// </summary>
        public void SetIdMediaType(int newId)
        {
            if (Id == -1)
                Id = newId;
        }

        public MediaType(eMediaType name)
        {
            Id = -1;
            Name = name;
        }

        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            Convert.StringToInt(listArg[0], out mId);
            Convert.StringToEnum<eMediaType>(listArg[1].ToUpper(), out Name);
        }



        public override string ToString()
        {
            return "id: " + Id + ", Name: " + Name.ToString();
        }
        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new MediaType in Sql 
                values.Add(Id.ToString());

            // Writes the enum member name, the text that Fill reads back after upper-casing.
            values.Add(Name.ToString());

            return values;
        }
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new MediaType in Sql 
                values.Add(ID_MEDIATYPE);
            values.Add(NAME);

            return values;
        }
        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();

            return request;
        }
    }
}
