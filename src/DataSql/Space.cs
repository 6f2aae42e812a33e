/*
 * Maps a row of the space table: a named view with an integer rotation, field of view, media and
 * sound ids, free-form options text, a follow-on space id, a duration and an owning project. Fill
 * parses a positional string list whose order matches GetColumns, and GetValues emits values in
 * that same order. SetRotation and GetRotation convert between the three stored integers and a
 * Unity Vector3. Options text has its double quotes replaced by single quotes whenever it enters
 * through the constructor or Fill.
 */
using System;
using System.Collections.Generic;

namespace DataSql
{
    [Serializable]
    public class Space : MotherSqlClass
    {
        public string Name;
        public int RotX, RotY, RotZ;
        public int Fov;
        public int IdMedia;
        public int IdSound;
        public string Options;
        public int IdSpaceOnEnded;
        public int Duration;
        public int IdProject;
        public int IdMediaAr;
        public DateTime LastChanged;

        public const string TABLE_NAME = "space";
        public const string ID_SPACE = TABLE_NAME + "." + ID;
        public const string NAME = TABLE_NAME + ".name";
        public const string ROT_X = TABLE_NAME + ".rotX";
        public const string ROT_Y = TABLE_NAME + ".rotY";
        public const string ROT_Z = TABLE_NAME + ".rotZ";
        public const string ID_MEDIA = TABLE_NAME + ".id_Media";
        public const string ID_SOUND = TABLE_NAME + ".id_Sound";
        public const string OPTIONS = TABLE_NAME + ".options";
        public const string ID_SPACE_ON_ENDED = TABLE_NAME + ".id_SpaceOnEnded";
        public const string DURATION = TABLE_NAME + ".duration";
        public const string ID_PROJECT = TABLE_NAME + ".id_Project";
        public const string ID_MEDIA_AR = TABLE_NAME + ".id_Media_Ar";
        public const string FOV = TABLE_NAME + ".fov";
        public const string LAST_CHANGED = TABLE_NAME + ".lastChanged";
        /// <summary>
        /// For this class it is 14: thirteen public fields plus Id, matching indices 0 to 13 read
        /// by Fill.
        /// </summary>
        private static readonly int mFieldsAndPropertiesCount;

        // Attributes
        [UnityEngine.SerializeField]
        private int mId;
        public int Id { get { return mId; } private set { mId = value; } }
        /// <summary>
        /// Text copy of LastChanged in TIME_FORMAT, set only by Fill, for Unity's serializer.
        /// </summary>
        [UnityEngine.SerializeField]
        private string mLastChanged;

        // Constructors
        static Space()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Space>();
        }

        public Space()
        {
            Id = -1;
            // Only the default constructor sets Fov to 60. The list constructor takes Fov from the
            // row, and the copy constructor takes it from the source.
            Fov = 60;
        }

        public Space(Space copy)
        {
            // Copies Id and all public fields. mLastChanged is not copied and stays null in the
            // new object.
            Id = copy.Id;
            Name = copy.Name;
            RotX = copy.RotX;
            RotY = copy.RotY;
            RotZ = copy.RotZ;
            Fov = copy.Fov;
            IdMedia = copy.IdMedia;
            IdSound = copy.IdSound;
            Options = copy.Options;
            IdSpaceOnEnded = copy.IdSpaceOnEnded;
            Duration = copy.Duration;
            IdProject = copy.IdProject;
            IdMediaAr = copy.IdMediaAr;
            LastChanged = copy.LastChanged;
        }

        public void SetIdSpace(int newId)
        {
            Id = newId;
        }

        public Space(List<string> listArg)
        {
            Fill(listArg);
        }

        public Space(string name, int idMedia, int idSound, string options, int rotX, int rotY, int rotZ, int fov, int idSpaceonEnded, int duration, int idProject, int idMediaAr, DateTime lastChanged)
        {
            Id = -1;
            Name = name;
            RotX = rotX;
            RotY = rotY;
            RotZ = rotZ;
            Fov = fov;
            IdMedia = idMedia;
            IdSound = idSound;
            // Double quotes in the options text become single quotes, e.g. {"a":1} is stored as
            // {'a':1}.
            Options = Convert.DoubleApostrofToOne(options);
            IdSpaceOnEnded = idSpaceonEnded;
            Duration = duration;
            IdProject = idProject;
            IdMediaAr = idMediaAr;
            LastChanged = lastChanged;
        }

        // Methods
        public override void Fill(List<string> listArg)
        {
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }
            // Fov is read from index 12, after IdMediaAr, matching its place in GetColumns rather
            // than its place among the field declarations.
            Convert.StringToInt(listArg[0], out mId);
            Name = listArg[1];
            Convert.StringToInt(listArg[2], out RotX);
            Convert.StringToInt(listArg[3], out RotY);
            Convert.StringToInt(listArg[4], out RotZ);
            Convert.StringToInt(listArg[5], out IdMedia);
            Convert.StringToInt(listArg[6], out IdSound);
            Options = listArg[7];
            // Applies the same quote swap as the constructor, so both entry paths store options in
            // the same form.
            Options = Convert.DoubleApostrofToOne(Options);
            Convert.StringToInt(listArg[8], out IdSpaceOnEnded);
            Convert.StringToInt(listArg[9], out Duration);
            Convert.StringToInt(listArg[10], out IdProject);
            Convert.StringToInt(listArg[11], out IdMediaAr);
            Convert.StringToInt(listArg[12], out Fov);
            Convert.StringToDateTime(listArg[13], out LastChanged);
            mLastChanged = LastChanged.ToString(TIME_FORMAT);
        }

        public override string ToString()
        {
            return "Id: " + Id + ", Name:" + Name + ", RotX: " + RotX + ", RotY: " + RotY + ", RotZ: " + RotZ + ", Fov: " + Fov + ", IdMedia: " + IdMedia + ", IdSound: " + IdSound
                + ", Options: " + Options + ", IdSpaceOnEnded: " + IdSpaceOnEnded + ", Duration: " + Duration + ", IdProject: " + IdProject + ", IdMediaAr: " + IdMediaAr + ", LastChanged: " + LastChanged;
        }

        /// <summary>
        /// Each component is rounded to the nearest int, and halves round to even. For example
        /// (10.4, 89.6, -0.5) becomes 10, 90 and 0, so fractional angles are lost.
        /// </summary>
        public void SetRotation(UnityEngine.Vector3 rotation)
        {
            RotX = UnityEngine.Mathf.RoundToInt(rotation.x);
            RotY = UnityEngine.Mathf.RoundToInt(rotation.y);
            RotZ = UnityEngine.Mathf.RoundToInt(rotation.z);
        }

        public UnityEngine.Vector3 GetRotation()
        {
            // Vector3 is a struct, so assigning all three components fully initializes rot without
            // calling new.
            UnityEngine.Vector3 rot;
            rot.x = RotX;
            rot.y = RotY;
            rot.z = RotZ;
            return rot;
        }

        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)
            {
                values.Add(Id.ToString());
            }
            values.Add(Name);
            values.Add(RotX.ToString());
            values.Add(RotY.ToString());
            values.Add(RotZ.ToString());
            // IdMedia, IdSound, IdSpaceOnEnded and IdMediaAr go through IntToString, so 0 becomes
            // a null entry. The rotation values, Duration, IdProject and Fov keep "0".
            values.Add(Convert.IntToString(IdMedia));
            values.Add(Convert.IntToString(IdSound));
            // Options is written as stored, i.e. with the single quotes produced on input.
            values.Add(Options);
            values.Add(Convert.IntToString(IdSpaceOnEnded));
            values.Add(Duration.ToString());
            values.Add(IdProject.ToString());
            values.Add(Convert.IntToString(IdMediaAr));
            values.Add(Fov.ToString());
            values.Add(LastChanged.ToString(TIME_FORMAT));

            return values;
        }

        public static List<string> GetColumns(bool withId = true)
        {
            List<string> columns = new List<string>();
            if (withId)
            {
                columns.Add(ID_SPACE);
            }
            columns.Add(NAME);
            columns.Add(ROT_X);
            columns.Add(ROT_Y);
            columns.Add(ROT_Z);
            columns.Add(ID_MEDIA);
            columns.Add(ID_SOUND);
            columns.Add(OPTIONS);
            columns.Add(ID_SPACE_ON_ENDED);
            columns.Add(DURATION);
            columns.Add(ID_PROJECT);
            columns.Add(ID_MEDIA_AR);
            columns.Add(FOV);
            columns.Add(LAST_CHANGED);

            return columns;
        }

        public static MySql.Request GetDefaultSelectRequest()
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Selects only spaces of the current project, e.g. "space.id_Project=12".
            // CurrentUser.CurrentProject must be set when this is called.
            request.Condition = ID_PROJECT + "=" + DataManager.Get.CurrentUser.CurrentProject.Id;
            return request;
        }
    }
}
