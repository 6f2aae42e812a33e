/*
 * Static helpers shared by the row classes. Convert parses column strings into typed values and
 * formats values back, including the quote swaps used for text that holds JSON. Utils counts a
 * type's public members by reflection and wraps Unity's JSON utility. The parse helpers return
 * false on failure instead of throwing, and the row classes ignore that return value.
 */
using System;
using System.Reflection;
using System.Text;

namespace DataSql
{
    public abstract class Convert
    {
        public static bool StringToInt(string value, out int ret)
        {
            // On failure ret is 0 and the method returns false.
            return int.TryParse(value, out ret);
        }

        public static bool StringToEnum<T>(string value, out T ret)
        {
            try
            {
                // Enum.Parse throws on null, empty or unknown names; the catch turns that into
                // false with default(T). Numeric strings such as "2" are accepted.
                ret = (T)Enum.Parse(typeof(T), value);
                return true;
            }
            catch (Exception)
            {
                ret = default(T);
                return false;
            }
        }

        public static bool StringToFloat(string value, out float ret)
        {
            // Uses the invariant culture, so "1.5" parses the same way in every locale.
            return float.TryParse(value, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out ret);
        }

        public static bool StringToDateTime(string value, out DateTime ret)
        {
            // Uses the current culture, unlike StringToFloat. On failure ret is DateTime.MinValue.
            return DateTime.TryParse(value, out ret);
        }

        public static bool StringToColor(string value, out UnityEngine.Color ret)
        {
            return UnityEngine.ColorUtility.TryParseHtmlString(value, out ret);
        }

        public static bool StringToBool(string value, out bool ret)
        {
            // ret is true for every value other than "0", including null or "yes". The return
            // value is true only for exactly "0" or "1".
            ret = value != "0";
            return (value == "0" || value == "1");
        }

        public static string BoolToSqlString(bool value)
        {
            if (value)
            {
                return "1";
            }
            return "0";
        }

        public static string DoubleApostrofToOne(string value)
        {
            value = value.Replace('\"', '\'');
            return value;
        }

        public static string OneApostrofToDouble(string value)
        {
            value = value.Replace('\'', '\"');
            return value;
        }

        /// <summary>
        /// Zero becomes null and any other value becomes its decimal text, e.g. 0 gives null and -3
        /// gives "-3".
        /// </summary>
        public static string IntToString(int value) //Permet de pas renvoyer "0" qui fait tout bugger
        {
            if (value == 0)
            {
                return null;
            }
            return value.ToString();
        }
    }


    public abstract class Utils
    {
        public static int GetNumberOfFieldsAndProperties<T>()
        {
            return GetNumberOfFields<T>() + GetNumberOfProperties<T>();
        }

        public static int GetNumberOfProperties<T>()
        {
            // DeclaredOnly and Instance leave out inherited, static and const members, so only the
            // class's own public instance properties are counted; GetNumberOfFields applies the
            // same rule to fields.
            return typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Length;
        }

        public static int GetNumberOfFields<T>()
        {
            return typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Length;
        }

        public static T FromJsonString<T>(string text)
        {
            try
            {
                // Exceptions are logged and default(T) is returned, which is null for a class
                // type.
                return UnityEngine.JsonUtility.FromJson<T>(text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Serialization.FromjsonString - exception " + e.ToString());
                return default(T);
            }
        }

        public static string ToJsonFile<T>(T data)
        {
            // Inserts a newline before each '{' that directly follows a ','.
            return AddNewLine(UnityEngine.JsonUtility.ToJson(data), ",{");
        }

        public static string AddNewLine(string text, string separator)
        {
            StringBuilder stb = new StringBuilder();
            // Tracks the previous character and compares old+c with the separator, so only a
            // two-character separator can match. The newline goes in before its second character,
            // e.g. "a,{b" with ",{" gives "a,\n{b".
            char old = ' ';
            foreach (char c in text)
            {
                if (string.Equals(separator, old.ToString() + c.ToString()))
                {
                    stb.Append('\n');
                }
                stb.Append(c);
                old = c;
            }
            return stb.ToString();
        }
    }
}
