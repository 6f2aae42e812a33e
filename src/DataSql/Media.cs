/*
 * Media maps one row of the media table to an object and back: name, description, URLs, options
 * and the ids of its category, type and library. Fill reads the nine entries by index. GetColumns
 * and GetValues produce names and values in that same order so the two lists can be paired for a
 * write, and both drop the id when withId is false. GetDefaultSelectRequest limits the select to
 * the library of the current user.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace DataSql
{
    [Serializable]
    public class Media : MotherSqlClass
    {
        public string Name;
        public string Description;
        public string Url;
        public string UrlThumb;
        public string Options;
        public int IdCategory;
        public int IdMediaType;
        public int IdLibrary;

        //parameters of Request constant
        public const string TABLE_NAME = "media";
        public const string ID_MEDIA = "media.id";
        public const string NAME = "media.name";
        public const string DESCRIPTION = "media.description";
        public const string URL = "media.URL";
        public const string URL_THUMB = "media.URLThumb";
        public const string OPTIONS= "media.options";
        public const string ID_CATEGORY = "media.id_Category";
        public const string ID_MEDIA_TYPE = "media.id_TypeMedia";
        public const string ID_LIBRARY = "media.id_Library";

        //fields and properties
        private static readonly int mFieldsAndPropertiesCount;
        /// <summary>
        /// Serialized backing field for the privately set Id; Fill targets it directly because a
        /// property cannot be an out argument.
        /// </summary>
        [SerializeField]
        private int mId;
        public int Id
        {
            get { return mId; }
            private set { mId = value; }
        }

        static Media()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Media>();
        }

        public Media()
        {
            Id = -1;

        }

        /// <summary>
        /// Assigns the key only while Id is -1, so it cannot overwrite an id that Fill has already
        /// read from a row.
        /// </summary>
        public void SetIdMedia(int newId)
        {
            if (Id == -1)
                Id = newId;
        }

        /// <summary>
        /// No -1 default is set here; the id comes straight from index 0 of the row, or Fill
        /// throws.
        /// </summary>
        public Media(List<string> listArg)
        {
            Fill(listArg);
        }

        public Media(string name, string description, string url, string urlThumb, string options, int idCategory, int idMediaType, int idLibrary)
        {
            Id = -1;
            Name = name;
            Description = description;
            Url = url;
            UrlThumb = urlThumb;
            Options = options;
            IdCategory = idCategory;
            IdMediaType = idMediaType;
            IdLibrary = idLibrary;
        }

        /// <summary>
        /// Needs at least the reflected member count of entries; indices 0 to 8 map to the id, the
        /// five strings, then IdCategory, IdMediaType and IdLibrary.
        /// </summary>
        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
          
            Convert.StringToInt(listArg[0], out mId);
            Name = listArg[1];
            Description = listArg[2];
            Url = listArg[3];
            UrlThumb = listArg[4];
            Options = listArg[5];
            Convert.StringToInt(listArg[6], out IdCategory);
            Convert.StringToInt(listArg[7], out IdMediaType);
            Convert.StringToInt(listArg[8], out IdLibrary);
        }

       

        public override string ToString()
        {
            return "Id: " +Id + ", Name: " + Name + ", Description: " +Description + ", Url: " + Url + ", UrlThumb: " + UrlThumb 
                + ", Options: " +Options + ", IdCategory: " + IdCategory + ", IdMediaType: " + IdMediaType + ", IdLibrary: " + IdLibrary;
        }
        /// <summary>
        /// With withId false the list starts at Name, giving eight values for the eight non-id
        /// columns that GetColumns(false) returns.
        /// </summary>
        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if(withId)//No id when we create a new Media in Sql 
                values.Add(Id.ToString());

            values.Add(Name);
            values.Add(Description);
            values.Add(Url);
            values.Add(UrlThumb);
            values.Add(Options);
            // IdCategory is turned into text by Convert.IntToString, while the other two ids use
            // int.ToString.
            values.Add(Convert.IntToString(IdCategory));
            values.Add(IdMediaType.ToString());
            values.Add(IdLibrary.ToString());

            return values;
        }
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Media in Sql 
                values.Add(ID_MEDIA);
            values.Add(NAME);
            values.Add(DESCRIPTION);
            values.Add(URL);
            values.Add(URL_THUMB);
            values.Add(OPTIONS);
            values.Add(ID_CATEGORY);
            values.Add(ID_MEDIA_TYPE);
            values.Add(ID_LIBRARY);

            return values;
        }
        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();            
            // Reads DataManager.Get.CurrentUser.Library.Id, so a current user with a loaded
            // library must exist first; only that library's media are selected.
            request.Condition = Media.ID_LIBRARY+"="+ DataManager.Get.CurrentUser.Library.Id;

            return request;
        }
    }

}
