/*
 * Maps a row of the quizz table: a title, question and information text tied to a project, plus
 * the id of a space. Fill parses a positional string list. GetValues and GetColumns produce
 * matching value and column lists. GetDefaultSelectRequest limits queries to the current user's
 * current project.
 */
using System;
using System.Collections.Generic;

namespace DataSql
{
    [Serializable]
    public class Quizz : MotherSqlClass
    {
        public string Title;
        public string Question;
        public string Information;
        public int IdSpaceOnEnded;
        public int IdProject;

        public const string TABLE_NAME = "quizz";
        public const string ID_QUIZZ = TABLE_NAME + "." + ID;
        public const string TITLE = TABLE_NAME + ".titre";
        public const string QUESTION = TABLE_NAME + ".question";
        public const string INFORMATION = TABLE_NAME + ".information";
        public const string ID_SPACE_ON_ENDED = TABLE_NAME + ".id_SpaceOnEnded";
        public const string ID_PROJECT = TABLE_NAME + ".id_Project";
        /// <summary>
        /// For this class it is 6: five public fields plus Id. This is the minimum list length Fill
        /// accepts.
        /// </summary>
        private static readonly int mFieldsAndPropertiesCount;

        // Attributes
        [UnityEngine.SerializeField]
        private int mId;
        /// <summary>
        /// Backed by the serialized private mId; the setter is private.
        /// </summary>
        public int Id { get { return mId; } private set { mId = value; } }

        // Constructors
        static Quizz()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Quizz>();
        }

        public Quizz()
        {
            Id = -1;
        }

        public void SetIdQuizz(int newId)
        {
            // Set-once: an id is accepted only while Id is still -1, so SetIdQuizz(5) followed by
            // SetIdQuizz(9) leaves 5. Fill bypasses this check by writing mId directly.
            if (Id == -1)
            {
                Id = newId;
            }
        }

        public Quizz(List<string> listArg)
        {
            Fill(listArg);
        }

        public Quizz(string title, string question, string information, int idSpaceOnEnded, int idProject)
        {
            Id = -1;
            Title = title;
            Question = question;
            Information = information;
            IdSpaceOnEnded = idSpaceOnEnded;
            IdProject = idProject;
        }

        // Methods
        public override void Fill(List<string> listArg)
        {
            // Needs at least 6 entries, read in order as id, title, question, information, space
            // id and project id.
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            // Text entries are copied exactly as given, null included. The int parses leave 0 when
            // they fail.
            Convert.StringToInt(listArg[0], out mId);
            Title = listArg[1];
            Question = listArg[2];
            Information = listArg[3];
            Convert.StringToInt(listArg[4], out IdSpaceOnEnded);
            Convert.StringToInt(listArg[5], out IdProject);
        }

        public override string ToString()
        {
            return "Id: " + Id + ", Title: " + Title + ", Question: " + Question + ", Information: " + Information + ", IdSpaceOnEnded: " + IdSpaceOnEnded + ", IdProject: " + IdProject;
        }

        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)
            {
                values.Add(Id.ToString());
            }
            values.Add(Title);
            values.Add(Question);
            values.Add(Information);
            // IdSpaceOnEnded uses plain ToString here, so 0 stays "0" rather than becoming null.
            values.Add(IdSpaceOnEnded.ToString());
            values.Add(IdProject.ToString());

            return values;
        }

        public static List<string> GetColumns(bool withId = true)
        {
            List<string> columns = new List<string>();
            if (withId)
            {
                columns.Add(ID_QUIZZ);
            }
            columns.Add(TITLE);
            columns.Add(QUESTION);
            columns.Add(INFORMATION);
            columns.Add(ID_SPACE_ON_ENDED);
            columns.Add(ID_PROJECT);

            return columns;
        }

        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Filters on the current project's id, e.g. "quizz.id_Project=12".
            // DataManager.Get.CurrentUser.CurrentProject must be set when this is called.
            request.Condition = ID_PROJECT + "=" + DataManager.Get.CurrentUser.CurrentProject.Id;
            return request;
        }
    }
}
