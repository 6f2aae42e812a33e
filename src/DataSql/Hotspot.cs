/*
 * Hotspot holds one placed object of a 3D space together with its actions, and maps it to and from
 * the hotspot table. Fill decodes a row list by index, converting text to numbers, booleans, the
 * alignment enum, a date and the JSON action list. GetColumns and GetValues emit names and values
 * in that same column order for writing back. The actions are held twice, as JSON text in Actions
 * and as the ListActions object: Fill rebuilds the object from the text, and GetValues rebuilds
 * the text from the object. The Set methods copy Unity vectors into the stored position, rotation,
 * size and scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;

namespace DataSql
{
    /// <summary>
    /// Holds the action list that Hotspot converts to and from JSON through Utils.ToJsonFile and
    /// Utils.FromJsonString.
    /// </summary>
    [Serializable]
    public class Actions
    {
        public List<Action> List;

        /// <summary>
        /// Creates the list on first use, then adds the action unless that same instance is already
        /// present; Action does not override equality, so Contains compares references and two
        /// separate Actions with equal fields are both kept.
        /// </summary>
        public void Add(Action action)
        {
            if (List == null)
                List = new List<Action>();

            if (!List.Contains(action))
                List.Add(action);
        }

        /// <summary>
        /// Does nothing when the list is null or empty; otherwise it removes the first
        /// reference-equal entry, and an action that is not in the list leaves it unchanged.
        /// </summary>
        public void Remove(Action actionToRemove)
        {

            if (List == null || List.Count == 0)
                return;

            List.Remove(actionToRemove);
        }
    }

    /// <summary>
    /// One entry of a hotspot's action list, carried inside the JSON text held in Hotspot.Actions.
    /// </summary>
    [Serializable]
    public class Action
    {
        public eEventAction Event;
        public int TimerBegin;
        public int TimerAfer;
        public eActionHotspot Type;
        public string Id;
        /// <summary>
        /// Parses the string Id through Convert.StringToInt on every read; the local starts at 0
        /// and is passed as the out target.
        /// </summary>
        public int getId
        {
            get
            {
                int id = 0;
                Convert.StringToInt(Id, out id);
                return id;
            }
        }
    }

    [Serializable]
    public class Hotspot : MotherSqlClass
    {
        public string Name;
        public float PosX;
        public float PosY;
        public float PosZ;
        public int RotX;
        public int RotY;
        public int RotZ;
        public int Width;
        public int Height;
        public float ScaleX;
        public float ScaleY;
        public float ScaleZ;
        public string Text;
        public int FontSize;
        public string FontColor;
        public string FontName;
        public eFontAlignement FontAlignement;
        public int Layer;
        public bool Autoplay = true;
        public bool Loop = true;
        public int IdSpace;
        public int IdMedia;
        public int IdMediaAr;
        public string Actions;  //Action json en base
        public Actions ListActions = new Actions(); //Liste utilisée dans le code
        public bool Visible;
        public DateTime LastChanged;
        public bool IsText;

        //parameters of Request constante
        public const string TABLE_NAME = "hotspot";
        public const string ID_HOTSPOT = "hotspot.id";
        public const string NAME = "hotspot.name";
        public const string POS_X = "hotspot.posX";
        public const string POS_Y = "hotspot.posY";
        public const string POS_Z = "hotspot.posZ";
        public const string ROT_X = "hotspot.rotX";
        public const string ROT_Y = "hotspot.rotY";
        public const string ROT_Z = "hotspot.rotZ";
        public const string SCALE_X = "hotspot.scaleX";
        public const string SCALE_Y = "hotspot.scaleY";
        public const string SCALE_Z = "hotspot.scaleZ";
        public const string WIDTH = "hotspot.width";
        public const string HEIGHT = "hotspot.height";
        public const string TEXT = "hotspot.text";
        public const string FONT_SIZE = "hotspot.fontSize";
        public const string FONT_COLOR = "hotspot.fontColor";
        public const string FONT_NAME = "hotspot.fontName";
        public const string FONT_ALIGNEMENT = "hotspot.fontAlignement";
        public const string LAYER = "hotspot.layer";
        public const string AUTOPLAY = "hotspot.videoAutoplay";
        public const string LOOP = "hotspot.videoLoop";
        public const string ID_SPACE = "hotspot.id_Space";
        public const string ID_MEDIA = "hotspot.id_Media";
        public const string ID_MEDIA_AR = "hotspot.id_Media_Ar";
        public const string ACTIONS = "hotspot.actions";
        public const string VISIBLE = "hotspot.visible";
        public const string LAST_CHANGED = "hotspot.lastChanged";
        public const string IS_TEXT = "hotspot.isText";

        //fields and properties
        private static readonly int mFieldsAndPropertiesCount;
        [SerializeField]
        private int mId;
        /// <summary>
        /// String form of LastChanged; only Fill assigns it, so the copy and value constructors
        /// leave it unset.
        /// </summary>
        [SerializeField]
        private string mLastChanged;

        public int Id
        {
            get { return mId; }
            private set { mId = value; }
        }
        static Hotspot()
        {
            mFieldsAndPropertiesCount = Utils.GetNumberOfFieldsAndProperties<Hotspot>() - 1;//-1 car on ne prend pas en compte la list d'actions 
        }


        /// <summary>
        /// Use when we create a new hotspot in 3D space
        /// </summary>
        public Hotspot()
        {
            // Id -1 marks a hotspot not yet inserted; the other defaults give a visible,
            // unrotated, unit-scale text style of size 30, with width, height and position left at
            // 0.
            Id = -1;
            Layer = 0;
            FontName = "default";
            FontAlignement = eFontAlignement.CENTER;
            Visible = true;
            Autoplay = true;
            Loop = true;
            RotX = 0;
            RotY = 0;
            RotZ = 0;
            ScaleX = 1f;
            ScaleY = 1f;
            ScaleZ = 1f;
            FontSize = 30;
            // ToHtmlStringRGB gives six hex digits with no leading '#', which GetFontColorHex adds
            // when it is asked for the colour.
            FontColor = ColorUtility.ToHtmlStringRGB(Color.black);
        }

        public Hotspot(Hotspot copy)
        {
            // Copies every data field including Id, so the copy refers to the same stored row;
            // mLastChanged is not copied.
            Id = copy.Id;
            Name = copy.Name;
            PosX = copy.PosX;
            PosY = copy.PosY;
            PosZ = copy.PosZ;
            RotX = copy.RotX;
            RotY = copy.RotY;
            RotZ = copy.RotZ;
            ScaleX = copy.ScaleX;
            ScaleY = copy.ScaleY;
            ScaleZ = copy.ScaleZ;
            Width = copy.Width;
            Height = copy.Height;
            Text = copy.Text;
            FontSize = copy.FontSize;
            FontColor = copy.FontColor;
            FontName = copy.FontName;
            FontAlignement = copy.FontAlignement;
            Layer = copy.Layer;
            Autoplay = copy.Autoplay;
            Loop = copy.Loop;
            IdSpace = copy.IdSpace;
            IdMedia = copy.IdMedia;
            IdMediaAr = copy.IdMediaAr;
            Actions = copy.Actions;
            // ListActions is copied through its JSON form, so editing the copy's actions leaves the
            // source's untouched.
            ListActions = Utils.FromJsonString<Actions>(Utils.ToJsonFile<Actions>(copy.ListActions));
            Visible = copy.Visible;
            LastChanged = copy.LastChanged;
            IsText = copy.IsText;
        }

        /// <summary>
        /// Use to set id hotspot when insert into database is done
        /// </summary>
        /// <param name="newId"></param>
        public void SetIdHotspot(int newId)
        {
            // Unlike the SetId methods of the other row classes, this assigns unconditionally, so
            // it also replaces an id that is not -1.
            Id = newId;
        }

        public Hotspot(List<string> listArg)
        {
            // Field initializers such as Autoplay, Loop and ListActions run before Fill, which
            // then overwrites them from the row.
            Fill(listArg);
        }

        public Hotspot(string name, float posX, float posY, float posZ, int rotX, int rotY, int rotZ, float scaleX, float scaleY, float scaleZ, int width, int height, string text, int fontSize, string fontColor, string fontName, eFontAlignement fontAlignement, int layer, bool autoplay, bool loop, int idSpace, int idMedia, int idMediaAr, string actions, Actions listActions, bool visible, DateTime lastChanged, bool isText)
        {
            // Id is forced to -1 whatever the caller passes, and listActions is stored by
            // reference, unlike the JSON round trip in the copy constructor; the Actions text is
            // not checked against it, and GetValues regenerates it from ListActions.
            Id = -1;
            Name = name;
            PosX = posX;
            PosY = posY;
            PosZ = posZ;
            RotX = rotX;
            RotY = rotY;
            RotZ = rotZ;
            Width = width;
            Height = height;
            ScaleX = scaleX;
            ScaleY = scaleY;
            ScaleZ = scaleZ;
            Text = text;
            FontSize = fontSize;
            FontColor = fontColor;
            FontName = fontName;
            FontAlignement = fontAlignement;
            Layer = layer;
            Autoplay = autoplay;
            Loop = loop;
            IdSpace = idSpace;
            IdMedia = idMedia;
            IdMediaAr = idMediaAr;
            Actions = actions;
            ListActions = listActions;
            Visible = visible;
            LastChanged = lastChanged;
            IsText = isText;
        }

        /// <summary>
        /// Returns FontColor with one leading '#' added when missing: "000000" gives "#000000", and
        /// "#FF00FF" comes back unchanged.
        /// </summary>
        public string GetFontColorHex()
        {
            if (FontColor.StartsWith("#"))
            {
                return FontColor;
            }
            return "#" + FontColor;
        }


        public override void Fill(List<string> listArg)
        {
            // The row order differs from the field declaration order: Visible at 22 comes before
            // ScaleX to ScaleZ at 23 to 25, matching GetColumns, so a row fetched with
            // GetColumns() lines up index for index.
            if (listArg == null || listArg.Count < mFieldsAndPropertiesCount)
            {
                throw new ArgumentException("number of args is incorrect");
            }

            Convert.StringToInt(listArg[0], out mId);
            Name = listArg[1];
            Convert.StringToFloat(listArg[2], out PosX);
            Convert.StringToFloat(listArg[3], out PosY);
            Convert.StringToFloat(listArg[4], out PosZ);
            Convert.StringToInt(listArg[5], out RotX);
            Convert.StringToInt(listArg[6], out RotY);
            Convert.StringToInt(listArg[7], out RotZ);
            Convert.StringToInt(listArg[8], out Width);
            Convert.StringToInt(listArg[9], out Height);
            Text = listArg[10];
            Convert.StringToInt(listArg[11], out FontSize);
            FontColor = listArg[12];
            FontName = listArg[13];

            // The alignment text is upper-cased before the enum is parsed; a name that does not
            // parse gives CENTER, the enum's first value.
            Convert.StringToEnum<eFontAlignement>(listArg[14].ToUpper(), out FontAlignement);
            Convert.StringToInt(listArg[15], out Layer);
            Convert.StringToBool(listArg[16], out Autoplay);
            Convert.StringToBool(listArg[17], out Loop);
            Convert.StringToInt(listArg[18], out IdSpace);
            Convert.StringToInt(listArg[19], out IdMedia);
            Convert.StringToInt(listArg[20], out IdMediaAr);
            Actions = listArg[21];
            // The stored JSON is passed through Convert.OneApostrofToDouble before parsing, the
            // counterpart of the DoubleApostrofToOne call in GetValues; the parsed object replaces
            // the ListActions set by the field initializer.
            ListActions = Utils.FromJsonString<Actions>(Convert.OneApostrofToDouble(Actions));
            Convert.StringToBool(listArg[22], out Visible);
            Convert.StringToFloat(listArg[23], out ScaleX);
            Convert.StringToFloat(listArg[24], out ScaleY);
            Convert.StringToFloat(listArg[25], out ScaleZ);
            Convert.StringToDateTime(listArg[26], out LastChanged);
            mLastChanged = LastChanged.ToString("yyyy-MM-dd HH:mm:ss.fff");//do the conversion here so no problem when storing the variable in the jsonFile
            Convert.StringToBool(listArg[27], out IsText);
        }
        /// <summary>
        ///  Méthode surchargée issue de la classe "objet" qui ne prend pas en compte la liste d'actions
        ///  
        /// </summary>
        /// <returns> string décrivant la classe Hotspot</returns>
        public override string ToString()
        {
            // The Actions text shown is whatever was last read, passed in or written, so edits
            // made to ListActions show up here only after GetValues has refreshed it.
            return "Id: " +Id + ", Name:" + Name + ", PosX: " + PosX + ", PosY: " + PosY + ", PosZ: " + PosZ 
                + ", RotX: " + RotX + ", RotY: " + RotY + ", RotZ: " + RotZ 
                + ", ScaleX: " + ScaleX + ", ScaleY: " + ScaleY + ", ScaleZ: " + ScaleZ 
                + ", Width: " + Width + ", Height: " + Height + ", Text: " + Text 
                + ", FontSize: " + FontSize + ", FontColor: " + FontColor + ", FontName: " + FontName 
                + ", FontAlignement: " + FontAlignement.ToString() + ", Layer: " +Layer +", Autoplay: " + Autoplay.ToString() 
                + ", Loop: " + Loop.ToString() + ", IdSpace: " + IdSpace 
                + ", IdMedia: " + IdMedia + ", IdMediaAr: " + IdMediaAr + ", Actions: " + Actions + ", Visible: " + Visible.ToString()
                + ", LastChanged: " + LastChanged + ", IsText: " + IsText.ToString();
        }

        public void SetPosition(Vector3 position)
        {
            PosX = position.x;
            PosY = position.y;
            PosZ = position.z;

        }
        public void SetRotation(Vector3 rotation)
        {
            // Each angle is first brought into the -180 to 180 range by ClampRotation, then
            // rounded because the fields hold whole degrees; for example 269.6 becomes -90.4 and
            // then -90.
            RotX = Mathf.RoundToInt(ClampRotation(rotation.x));
            RotY = Mathf.RoundToInt(ClampRotation(rotation.y));
            RotZ = Mathf.RoundToInt(ClampRotation(rotation.z));
        }
        public void SetSize(Vector2 size)
        {
            // Rounds to whole units; a size of (120.6, 80.4) stores Width 121 and Height 80.
            Width = Mathf.RoundToInt(size.x);
            Height = Mathf.RoundToInt(size.y);
        }
        public void SetScale(Vector3 scale)
        {
            ScaleX = scale.x;
            ScaleY = scale.y;
            ScaleZ = scale.z;
        }

        public List<string> GetValues(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Hotspot in Sql 
                values.Add(Id.ToString());

            values.Add(Name);
            // Floats are written with InvariantCulture, so the decimal separator is always '.'
            // whatever the device locale; 1.5 stays "1.5" rather than "1,5".
            values.Add(PosX.ToString(CultureInfo.InvariantCulture));
            values.Add(PosY.ToString(CultureInfo.InvariantCulture));
            values.Add(PosZ.ToString(CultureInfo.InvariantCulture));
            values.Add(RotX.ToString());
            values.Add(RotY.ToString());
            values.Add(RotZ.ToString());
            values.Add(Width.ToString());
            values.Add(Height.ToString());
            values.Add(Text);
            values.Add(FontSize.ToString());
            values.Add(FontColor);
            values.Add(FontName);
            values.Add(FontAlignement.ToString());
            values.Add(Layer.ToString());
            values.Add(Convert.BoolToSqlString(Autoplay));
            values.Add(Convert.BoolToSqlString(Loop));
            values.Add(IdSpace.ToString());
            values.Add(Convert.IntToString(IdMedia));
            values.Add(Convert.IntToString(IdMediaAr));
            // Refreshes the Actions text from ListActions before adding it, so calling GetValues
            // also changes this object's Actions field.
            Actions = Utils.ToJsonFile<Actions>(ListActions);
            values.Add(Convert.DoubleApostrofToOne(Actions));
            values.Add(Convert.BoolToSqlString(Visible));
            values.Add(ScaleX.ToString(CultureInfo.InvariantCulture));
            values.Add(ScaleY.ToString(CultureInfo.InvariantCulture));
            values.Add(ScaleZ.ToString(CultureInfo.InvariantCulture));
            // Uses a millisecond format, finer than MotherSqlClass.TIME_FORMAT, and the same
            // pattern Fill uses for mLastChanged.
            values.Add(LastChanged.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            values.Add(Convert.BoolToSqlString(IsText));
            
            return values;
        }
        /// <summary>
        /// Must list the columns in the same order as GetValues and as the indices Fill reads; with
        /// withId false the id is dropped and every later entry shifts one place left, which
        /// matches GetValues(false) for inserts but not Fill.
        /// </summary>
        public static List<string> GetColumns(bool withId = true)
        {
            List<string> values = new List<string>();
            if (withId)//No id when we create a new Hotspot in Sql 
                values.Add(ID_HOTSPOT);
            values.Add(NAME);
            values.Add(POS_X);
            values.Add(POS_Y);
            values.Add(POS_Z);
            values.Add(ROT_X);
            values.Add(ROT_Y);
            values.Add(ROT_Z);
            values.Add(WIDTH);
            values.Add(HEIGHT);
            values.Add(TEXT);
            values.Add(FONT_SIZE);
            values.Add(FONT_COLOR);
            values.Add(FONT_NAME);
            values.Add(FONT_ALIGNEMENT);
            values.Add(LAYER);
            values.Add(AUTOPLAY);
            values.Add(LOOP);
            values.Add(ID_SPACE);
            values.Add(ID_MEDIA);
            values.Add(ID_MEDIA_AR);
            values.Add(ACTIONS);
            values.Add(VISIBLE);
            values.Add(SCALE_X);
            values.Add(SCALE_Y);
            values.Add(SCALE_Z);
            values.Add(LAST_CHANGED);
            values.Add(IS_TEXT);

            return values;
        }
        public static MySql.Request GetSelectRequest(int idSpace)
        {
            MySql.Request request = new MySql.Request();
            request.Tables = new List<string>() { TABLE_NAME };
            request.Columns = GetColumns();
            // Selects every hotspot whose id_Space equals the given value, with all columns in
            // GetColumns order.
            request.Condition = Hotspot.ID_SPACE + "=" + idSpace;

            return request;

        }

        /// <summary>
        /// Shifts an angle by one full turn when it lies beyond ±180: 270 gives -90 and -190 gives
        /// 170, while 180 and -180 stay as they are.
        /// </summary>
        private float ClampRotation(float rot)
        {
            if (rot > 180f)
                rot -= 360f;
            if (rot < -180f)
                rot += 360f;
            return rot;
        }


    }
}
