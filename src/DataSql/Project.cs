/*
 * Maps one row of the project table to a serializable Unity object and back again. Fill parses
 * rows that arrive as positional string lists. GetValues and GetColumns produce matching lists of
 * values and table-qualified column names, in the same order, for writing. GetDefaultSelectRequest
 * uses GetColumns and a filter on the current user to build the standard query. A new object keeps
 * Id -1 until SetIdProject or Fill assigns one.
 */
using System;
using System.Collections.Generic;

namespace DataSql
{
    [Serializable]
    public class Project : MotherSqlClass
    {
        public string Name;
        public int IdSpace;
        public bool Private;
        public bool IsPublish;
        public string KeyAccess;
        public int IdUser;
        public int IdMedia;
        public bool IsAr;
        public int IdMediaAr;
        public string Version;
        public DateTime LastChanged;

        /// <summary>
        /// Every column constant is prefixed with this table name, so NAME is "project.name" and
        /// the columns come out qualified.
        /// </summary>
        public const string TABLE_NAME = "project";
        public const string ID_PROJECT = TABLE_NAME + "." + ID;
        public const string NAME = TABLE_NAME + ".name";
        public const string ID_SPACE = TABLE_NAME + ".id_Space";
        public const string PRIVATE = TABLE_NAME + ".private";
        public const string IS_PUBLISH = TABLE_NAME + ".isPublish";
        public const string KEY_ACCESS = TABLE_NAME + ".key_access";
        public const string FOV = TABLE_NAME + ".fov";
        public const string ID_USER = TABLE_NAME + ".id_User";
        public const string ID_MEDIA = TABLE_NAME + ".id_Media";
        public const string IS_AR = TABLE_NAME + ".isAr";
        public const string ID_MEDIA_AR = TABLE_NAME + ".id_Media_Ar";
        public const string VERSION = TABLE_NAME + ".version_Editor";
        public const string LAST_CHANGED = TABLE_NAME + ".lastChanged";
        /// <summary>
        /// Computed once by the static constructor. For this class it is 12 (11 public fields plus
        /// Id), which is exactly how many entries Fill reads.
        /// </summary>
        private static readonly int mFieldsAndPropertiesCount;

        // Attributes
        [UnityEngine.SerializeField]
        private int mId;
        /// <summary>
        /// Id is backed by mId, which carries SerializeField so Unity serializes the id even though
        /// the field is private. The setter is private, so outside code changes Id only through
        /// SetIdProject or Fill.
        /// </summary>
        public int Id { get { return mId; } private set { mId = value; } }
        /// <summary>
        /// Holds LastChanged as TIME_FORMAT text for Unity's serializer, which does not store
        /// DateTime values. Only Fill sets it, so objects built by the other constructors leave it
        /// null.
        /// </summary>
        [UnityEngine.SerializeField]
        private string mLastChanged;

        // Constructors
        static Project()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Project>();
        }

        public Project()
        {
            // Id starts at -1 until SetIdProject or Fill replaces it.
            Id = -1;
        }

        public Project(Project copy)
        {
            // Copies Id and every public field. mLastChanged is not copied, so in the new object
            // it stays null.
            Id = copy.Id;
            Name = copy.Name;
            IdSpace = copy.IdSpace;
            Private = copy.Private;
            IsPublish = copy.IsPublish;
            KeyAccess = copy.KeyAccess;
            IdUser = copy.IdUser;
            IdMedia = copy.IdMedia;
            IsAr = copy.IsAr;
            IdMediaAr = copy.IdMediaAr;
            Version = copy.Version;
            LastChanged = copy.LastChanged;
        }

        public void SetIdProject(int newId)
        {
            // Overwrites Id unconditionally, unlike the set-once setters of Quizz, QuizzResponse
            // and UserState.
            Id = newId;
        }

        public Project(List<string> listArg)
        {
            // Delegates to Fill, so a null or too-short list throws ArgumentException here.
            Fill(listArg);
        }

        public Project(string name, int idSpace, bool privateValue, bool isPublish, string keyAccess, int idUser, int idMedia,
           bool isAr, int idMediaAr, string version, DateTime lastChanged)
        {
            Id = -1;
            Name = name;
            IdSpace = idSpace;
            Private = privateValue;
            IsPublish = isPublish;
            KeyAccess = keyAccess;
            IdUser = idUser;
            IdMedia = idMedia;
            IsAr = isAr;
            IdMediaAr = idMediaAr;
            Version = version;
            LastChanged = lastChanged;
        }

        // Methods
        public override void Fill(List<string> listArg)
        {
            // Rejects null lists and lists shorter than the 12 members counted by reflection.
            // Longer lists pass, and only indices 0 to 11 are read.
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            // Indices follow the order of GetColumns(true). Parse failures are silent: a bad int
            // leaves 0, a bad date leaves DateTime.MinValue, and StringToBool treats anything
            // other than "0" as true, so "yes" gives true.
            Convert.StringToInt(listArg[0], out mId);
            Name = listArg[1];
            Convert.StringToInt(listArg[2], out IdSpace);
            Convert.StringToBool(listArg[3], out Private);
            Convert.StringToBool(listArg[4], out IsPublish);
            KeyAccess = listArg[5];
            Convert.StringToInt(listArg[6], out IdUser);
            Convert.StringToInt(listArg[7], out IdMedia);
            Convert.StringToBool(listArg[8], out IsAr);
            Convert.StringToInt(listArg[9], out IdMediaAr);
            Version = listArg[10];
            Convert.StringToDateTime(listArg[11], out LastChanged);
            // Only Fill refreshes this text copy of the parsed time.
            mLastChanged = LastChanged.ToString(TIME_FORMAT);
        }

        public override string ToString()
        {
            return "Id: " + Id + ", Name:" + Name + ", IdSpace:" + IdSpace + ", Private:" + Private.ToString() + ", IsPublish:" + IsPublish.ToString() + ", KeyAccess:" + KeyAccess + ", IdUser: " + IdUser + ", IdMedia: " + IdMedia +
                ", IsAr: " + IsAr.ToString() + ", IdMediaAr: " + IdMediaAr + ", Version: " + Version + ", LastChanged: " + LastChanged;
        }

        /// <summary>
        /// Emits values in the same order as GetColumns with the same withId flag, so the two lists
        /// pair up by index. Passing withId false drops the leading Id.
        /// </summary>
        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)
            {
                values.Add(Id.ToString());
            }
            values.Add(Name);
            // IdSpace goes through IntToString, so 0 becomes a null entry. IdUser, IdMedia and
            // IdMediaAr use plain ToString and keep "0".
            values.Add(Convert.IntToString(IdSpace));
            // Booleans are written as "1" or "0", the two strings StringToBool reads back.
            values.Add(Convert.BoolToSqlString(Private));
            values.Add(Convert.BoolToSqlString(IsPublish));
            values.Add(KeyAccess);
            values.Add(IdUser.ToString());

            values.Add(IdMedia.ToString());
            values.Add(Convert.BoolToSqlString(IsAr));
            values.Add(IdMediaAr.ToString());
            values.Add(Version);
            // Formatted with TIME_FORMAT; Fill parses it back with DateTime.TryParse under the
            // current culture.
            values.Add(LastChanged.ToString(TIME_FORMAT));

            return values;
        }

        /// <summary>
        /// This order must stay aligned with GetValues and with the indices Fill reads.
        /// </summary>
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> columns = new List<string>();
            if (withId)
            {
                columns.Add(ID_PROJECT);
            }
            columns.Add(NAME);
            columns.Add(ID_SPACE);
            columns.Add(PRIVATE);
            columns.Add(IS_PUBLISH);
            columns.Add(KEY_ACCESS);
            columns.Add(ID_USER);
            columns.Add(ID_MEDIA);
            columns.Add(IS_AR);
            columns.Add(ID_MEDIA_AR);
            columns.Add(VERSION);
            columns.Add(LAST_CHANGED);

            return columns;
        }

        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Built as literal text: for a current user id of 42 the condition reads
            // "project.id_User=42 OR project.id_User=0". DataManager.Get.CurrentUser.Data must be
            // set when this is called.
            request.Condition = ID_USER + "=" + DataManager.Get.CurrentUser.Data.Id + " OR " + ID_USER + "=0"; // Show all user admins projects
            return request;
        }
    }
}
