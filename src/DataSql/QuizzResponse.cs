/*
 * Maps a row of the quizz_reponses table: one answer text for a quizz, a correct flag and the
 * owning project id. Fill reads a positional string list in the order GetColumns lists the
 * columns. GetValues writes the values back in that same order. GetDefaultSelectRequest restricts
 * queries to the current project.
 */
using System;
using System.Collections.Generic;

namespace DataSql
{
    [Serializable]
    public class QuizzResponse : MotherSqlClass
    {
        public int IdQuizz;
        public string Response;
        public bool Correct;
        public int IdProject;

        public const string TABLE_NAME = "quizz_reponses";
        public const string ID_RESPONSE = TABLE_NAME + "." + ID;
        public const string ID_QUIZZ = TABLE_NAME + ".id_Quizz";
        public const string RESPONSE = TABLE_NAME + ".reponse";
        public const string CORRECT = TABLE_NAME + ".correct";
        public const string ID_PROJECT = TABLE_NAME + ".id_Project";
        /// <summary>
        /// For this class it is 5: four public fields plus Id. Fill requires at least this many
        /// entries.
        /// </summary>
        private static readonly int mFieldsAndPropertiesCount;

        // Attributes
        [UnityEngine.SerializeField]
        private int mId;
        public int Id { get { return mId; } private set { mId = value; } }


        // Constructors
        static QuizzResponse()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<QuizzResponse>();
        }

        public QuizzResponse()
        {
            Id = -1;
        }

        public void SetIdQuizzResponse(int newId)
        {
            // Set-once: a new id is ignored unless Id is still -1. Fill can still overwrite mId.
            if (Id == -1)
            {
                Id = newId;
            }
        }

        public QuizzResponse(List<string> listArg)
        {
            Fill(listArg);
        }

        public QuizzResponse(int idQuizz, string response, bool correct, int idProject)
        {
            Id = -1;
            IdQuizz = idQuizz;
            Response = response;
            Correct = correct;
            IdProject = idProject;
        }

        // Methods
        public override void Fill(List<string> listArg)
        {
            // Needs at least 5 entries, read as id, quizz id, response text, correct flag and
            // project id.
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            Convert.StringToInt(listArg[0], out mId);
            Convert.StringToInt(listArg[1], out IdQuizz);
            Response = listArg[2];
            // "0" gives false; any other string, including null or "true", gives true.
            Convert.StringToBool(listArg[3], out Correct);
            Convert.StringToInt(listArg[4], out IdProject);
        }

        public override string ToString()
        {
            return "Id: " + Id + ", IdQuizz: " + IdQuizz + ", Response: " + Response + ", Correct: " + Correct.ToString() + ", IdProject: " + IdProject;
        }

        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)
            {
                values.Add(Id.ToString());
            }
            values.Add(IdQuizz.ToString());
            values.Add(Response);
            // Written as "1" or "0", which Fill's StringToBool reads back unchanged.
            values.Add(Convert.BoolToSqlString(Correct));
            values.Add(IdProject.ToString());

            return values;
        }

        public static List<string> GetColumns(bool withId = true)
        {
            List<string> columns = new List<string>();
            if (withId)
            {
                columns.Add(ID_RESPONSE);
            }
            columns.Add(ID_QUIZZ);
            columns.Add(RESPONSE);
            columns.Add(CORRECT);
            columns.Add(ID_PROJECT);

            return columns;
        }

        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Only responses whose id_Project equals the current project's id are selected, e.g.
            // "quizz_reponses.id_Project=12".
            request.Condition = ID_PROJECT + "=" + DataManager.Get.CurrentUser.CurrentProject.Id;
            return request;
        }
    }
}
