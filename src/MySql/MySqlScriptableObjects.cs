/*
 * Two Unity ScriptableObject assets that hold connection settings. MySqlConnection stores database
 * credentials and builds a data source name. MySqlData stores the server location, script paths
 * and the function name sent for each kind of request. CreateAssetMenu lets both be created from
 * Unity's Create menu.
 */
using UnityEngine;

namespace MySql
{
    [CreateAssetMenu(fileName = "MySqlConnection", menuName = "MySQL/MySqlConnection", order = 1)]
    public class MySqlConnection : ScriptableObject
    {
        public string DriverName;
        public string DatabaseName;
        public string Host;
        public string Port;
        public string User;
        public string Pwd;

        public string GetDataSourceName()
        {
            // Builds the data source name from the stored fields, e.g. "mysql", "app", "localhost"
            // and "3306" give "mysql:dbname=app;host=localhost;port=3306".
            return DriverName + ":dbname=" + DatabaseName + ";host=" + Host + ";port=" + Port;
        }
    }

    [CreateAssetMenu(fileName = "MySqlData", menuName = "MySQL/MySqlData", order = 1)]
    public class MySqlData : ScriptableObject
    {
        public enum eFctParameters
        {
            SELECT,
            INSERT,
            UPDATE,
            DELETE,
            CREATE,
            DROP,
            CUSTOM,
            MULTI
        }

        /// <summary>
        /// The base address and sub-folder that GetUrlPhpFile and GetUrlPhpFolder join with "/".
        /// Both default to empty.
        /// </summary>
        public string DefaultPhpServer = "";
        public string PhpServer = "";
        public string PhpFile = "Index.php";
        public string Authentification = "../CheckAuthentification.php";
        public string GetRole = "../GetRole.php";
        public string UserWordpress = "../WPUser.php";
        public string UploadFile = "../uploadFile.php";
        public string DeleteFile = "../deleteFile.php";

        /// <summary>
        /// Names returned by GetFctParameters for each eFctParameters value; they can be edited per
        /// asset.
        /// </summary>
        public string FctSelect = "Select";
        public string FctInsert = "Insert";
        public string FctUpdate = "Update";
        public string FctDelete = "Delete";
        public string FctCreate = "Create";
        public string FctDrop = "Drop";
        public string FctCustomRequest = "Custom";
        public string FctMultiRequest = "Multi";

        public string GetUrlPhpFile()
        {
            // Always inserts both slashes, e.g. "srv" and "api" give "srv/api/Index.php", and two
            // empty parts give "//Index.php".
            return DefaultPhpServer + "/" + PhpServer + "/" + PhpFile;
        }

        public string GetUrlPhpFolder()
        {
            return DefaultPhpServer + "/" + PhpServer;
        }

        public string GetFctParameters(eFctParameters param)
        {
            string fct = "";
            // Each of the eight enum values maps to its field. A value outside the enum falls
            // through and returns an empty string.
            switch (param)
            {
                case eFctParameters.SELECT:
                    fct = FctSelect;
                    break;
                case eFctParameters.INSERT:
                    fct = FctInsert;
                    break;
                case eFctParameters.UPDATE:
                    fct = FctUpdate;
                    break;
                case eFctParameters.DELETE:
                    fct = FctDelete;
                    break;
                case eFctParameters.CREATE:
                    fct = FctCreate;
                    break;
                case eFctParameters.DROP:
                    fct = FctDrop;
                    break;
                case eFctParameters.CUSTOM:
                    fct = FctCustomRequest;
                    break;
                case eFctParameters.MULTI:
                    fct = FctMultiRequest;
                    break;
            }
            return fct;
        }
    }
}
