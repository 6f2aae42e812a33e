/*
 * User maps one row of the user table to an object and back: names, login, password text, email,
 * an editor-access flag and a URL. Fill reads the eight entries by index in the order GetColumns
 * lists them. GetValues writes them in that same order, converting AccessEditor with
 * Convert.BoolToSqlString. The id stays -1 until SetIdUser sets the key once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace DataSql
{
    [Serializable]
    public class User : MotherSqlClass
    {
        public string DisplayName;
        public string Nicename;
        public string Login;
        public string Pwd;
        public string Email;
        /// <summary>
        /// Read from and written to the user_status column, converted through StringToBool and
        /// BoolToSqlString.
        /// </summary>
        public bool AccessEditor;
        public string UrlEditor;

        //parameters of Request constante
        public const string TABLE_NAME = "user";
        public const string ID_USER = "user.id";
        public const string DISPLAY_NAME = "user.display_name";
        public const string NICENAME = "user.user_nicename";
        public const string LOGIN = "user.user_login";
        public const string PWD = "user.user_pass";
        public const string EMAIL = "user.user_email";
        public const string ACCESS_EDITOR = "user.user_status";
        public const string URL_EDITOR = "user.user_url";

        //fields and properties
        private static readonly int mFieldsAndPropertiesCount;
        [SerializeField]
        private int mId;
        public int Id
        {
            get { return mId; }
            private set { mId = value; }
        }

        static User()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<User>();
        }

        public User()
        {
            Id = -1;
        }

        /// <summary>
        /// Changes Id only from -1, so a user already read by Fill keeps its stored key.
        /// </summary>
        public void SetIdUser(int newId)
        {
            if (Id == -1)
                Id = newId;
        }

        /// <summary>
        /// Id is not preset to -1 here; Fill sets it from index 0 or throws.
        /// </summary>
        public User(List<string> listArg)
        {
            Fill(listArg);
        }

        public User(string displayName, string nicename, string login, string pwd, string email, bool access, string url)
        {
            Id = -1;
            DisplayName = displayName;
            Nicename = nicename;
            Login = login;
            Pwd = pwd;
            Email = email;
            AccessEditor = access;
            UrlEditor = url;

        }

        /// <summary>
        /// Null or a list shorter than the reflected member count throws ArgumentException; index 6
        /// is the flag and index 7 the URL, matching ACCESS_EDITOR and URL_EDITOR in GetColumns.
        /// </summary>
        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }

            Convert.StringToInt(listArg[0], out mId);
            DisplayName = listArg[1];
            Nicename = listArg[2];
            Login = listArg[3];
            Pwd = listArg[4];
            Email = listArg[5];
            Convert.StringToBool(listArg[6], out AccessEditor);
            UrlEditor = listArg[7];
           
        }
        /// <summary>
        ///  Méthode surchargée issue de la classe "objet"
        ///  
        /// </summary>
        /// <returns> string décrivant la classe User</returns>
        public override string ToString()
        {
            // Lists every field, Pwd included, in the same order as GetColumns.
            return "Id: " + Id + ", DisplayName:" + DisplayName + ", Nicename: " + Nicename + ", Login: " + Login
                + ", Pwd: " + Pwd + ", Email: " + Email + ", Access : " + AccessEditor.ToString() + ", UrlEditor: " + UrlEditor;
        }
        /// <summary>
        /// withId false drops only the first entry, leaving seven values to pair with
        /// GetColumns(false).
        /// </summary>
        public List<string> GetValues(bool withId = true)
        {

            List<string> values = new List<string>();
            if (withId)//No id when we create a new User in Sql 
                values.Add(Id.ToString());

            values.Add(DisplayName);
            values.Add(Nicename);
            values.Add(Login);
            values.Add(Pwd);
            values.Add(Email);
            values.Add(Convert.BoolToSqlString(AccessEditor));
            values.Add(UrlEditor);

            return values;
        }
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new User in Sql 
                values.Add(ID_USER);
            values.Add(DISPLAY_NAME);
            values.Add(NICENAME);
            values.Add(LOGIN);
            values.Add(PWD);
            values.Add(EMAIL);
            values.Add(ACCESS_EDITOR);
            values.Add(URL_EDITOR);

            return values;
        }
        /// <summary>
        /// No condition is set, so the request covers every row of the user table.
        /// </summary>
        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();

            return request;
        }
    }
}
