/*
 * Tracks a client session per user in the userState table: a random guid, the user id, the current
 * action and a last-updated time. UserAction is a small serializable record of an event and the
 * project and space it concerns. UserState stores that record as JSON text in one column.
 * GetValues turns the JSON's double quotes into single quotes and Fill turns them back before
 * parsing, so the two conversions must stay paired. GetDefaultSelectRequest returns only the
 * current user's states updated within the last 20 seconds.
 */
using System;
using System.Collections.Generic;

namespace DataSql
{
    [Serializable]
    public class UserAction
    {
        public eUserEventAction Event;

        public int IdProject;
        public int IdSpace;

        public UserAction()
        {
            // The default action is LOGGED with both ids set to -1.
            Event = eUserEventAction.LOGGED;
            IdProject = -1;
            IdSpace = -1;
        }

        public UserAction(eUserEventAction action, int idProject, int idSpace)
        {
            Event = action;
            IdProject = idProject;
            IdSpace = idSpace;
        }
    }

    [Serializable]
    public class UserState : MotherSqlClass
    {
        // Public
        public string Guid;
        public int IdUser;
        public UserAction CurrentAction;
        public DateTime LastUpdated;

        public const string TABLE_NAME = "userState";
        public const string ID_USERSTATE = TABLE_NAME + "." + ID;
        public const string GUID = TABLE_NAME + ".guid";
        public const string ID_USER = TABLE_NAME + ".id_User";
        public const string CURRENT_ACTION = TABLE_NAME + ".currentAction";
        public const string LAST_UPDATED = TABLE_NAME + ".lastUpdated";
        /// <summary>
        /// For this class it is 5: four public fields plus Id. Fill reads exactly indices 0 to 4.
        /// </summary>
        private static readonly int mFieldsAndPropertiesCount;

        // Attributes
        [UnityEngine.SerializeField]
        private int mId;
        public int Id { get { return mId; } private set { mId = value; } }
        /// <summary>
        /// Written only by InitUserState; other code reads the Guid string instead.
        /// </summary>
        private System.Guid mGuid;

        // Constructors
        static UserState()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<UserState>();
        }

        public UserState()
        {
            Id = -1;
        }

        public void InitUserState(int idUser)
        {
            // Each call creates a new random guid, so calling InitUserState again gives a
            // different session identity; Id is left untouched. LastUpdated uses local time, the
            // same clock the select filter uses.
            mGuid = System.Guid.NewGuid();
            Guid = mGuid.ToString();
            IdUser = idUser;
            CurrentAction = new UserAction();
            LastUpdated = System.DateTime.Now;
        }

        public UserState(UserState copy)
        {
            Id = copy.Id;
            Guid = copy.Guid;
            IdUser = copy.IdUser;
            // UserAction is a class, so the copy shares the same CurrentAction instance as the
            // source, and a change to one is seen by both.
            CurrentAction = copy.CurrentAction;
            LastUpdated = copy.LastUpdated;
        }

        public void SetIdUserState(int newId)
        {
            // Set-once: the id changes only while it is still -1.
            if (Id == -1)
            {
                Id = newId;
            }
        }

        public UserState(List<string> listArg)
        {
            Fill(listArg);
        }

        public UserState(string guid, int idUser, UserAction action, DateTime lastUpdated)
        {
            Id = -1;
            Guid = guid;
            IdUser = idUser;
            CurrentAction = action;
            LastUpdated = lastUpdated;
        }

        // Methods
        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            Convert.StringToInt(listArg[0], out mId);
            Guid = listArg[1];
            Convert.StringToInt(listArg[2], out IdUser);
            // The stored JSON uses single quotes, so they are turned back into double quotes
            // before parsing. If parsing throws, FromJsonString logs the error and CurrentAction
            // becomes null.
            CurrentAction = Utils.FromJsonString<UserAction>(Convert.OneApostrofToDouble(listArg[3]));
            Convert.StringToDateTime(listArg[4], out LastUpdated);
        }

        public override string ToString()
        {
            return "Id: " + Id + ", Guid:" + Guid + ", IdUser: " + IdUser + ", LastUpdated: " + LastUpdated;
        }

        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)
            {
                values.Add(Id.ToString());
            }
            values.Add(Guid);
            values.Add(IdUser.ToString());
            // The serialized action has its double quotes swapped for single quotes, e.g.
            // "IdProject":3 is stored as 'IdProject':3. Fill reverses this swap.
            values.Add(Convert.DoubleApostrofToOne(Utils.ToJsonFile(CurrentAction)));
            values.Add(LastUpdated.ToString(TIME_FORMAT));

            return values;
        }

        public static List<string> GetColumns(bool withId = true)
        {
            List<string> columns = new List<string>();
            if (withId)
            {
                columns.Add(ID_USERSTATE);
            }
            columns.Add(GUID);
            columns.Add(ID_USER);
            columns.Add(CURRENT_ACTION);
            columns.Add(LAST_UPDATED);

            return columns;
        }

        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Matches rows for the current user whose lastUpdated is at or after now minus 20
            // seconds. The threshold is formatted with TIME_FORMAT and quoted as a string literal
            // in the condition.
            request.Condition = ID_USER + "=" + DataManager.Get.CurrentUser.Data.Id + 
                " AND " + LAST_UPDATED + ">='" + DateTime.Now.AddSeconds(-20).ToString(TIME_FORMAT) + "'";
            return request;
        }
    }
}
