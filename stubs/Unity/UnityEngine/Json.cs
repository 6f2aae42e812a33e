// Stand-in for Unity's JsonUtility (UnityEngine.JSONSerializeModule), written with Newtonsoft.Json's reader and writer
// and Unity's serialisation rules: public fields and [SerializeField] private fields only (never properties), enums
// as numbers, nested [Serializable] classes and structs, List<T> and T[]; Dictionary, interfaces, delegates and
// non-[Serializable] classes are skipped; null strings are written "", null lists [], null nested objects as
// default objects; a UnityEngine.Object reference is written {"instanceID":n} and read back as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity stops nesting serializable classes at this depth.
        private const int kMaxDepth = 10;

        /// <summary>
        /// This stub has only the compact form; Unity also has ToJson(object, bool prettyPrint),
        /// which indents the output when the second argument is true, so calls to that overload do
        /// not compile against this stub.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            Type type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || IsList(type))
            {
                // Unity serialises objects only; anything else gives an empty object.
                return "{}";
            }
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.None;
                writer.FloatFormatHandling = FloatFormatHandling.Symbol;
                WriteObject(writer, obj, type, 0);
                writer.Flush();
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        /// <summary>
        /// Unity's JsonUtility also has FromJsonOverwrite, which fills an existing object,
        /// including a MonoBehaviour or ScriptableObject, instead of creating a new one; this stub
        /// has no such method.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (type.IsAbstract || type.IsInterface)
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            JObject root = Parse(json);
            object result = CreateInstance(type);
            result = ReadObject(root, result, type, 0);
            return result;
        }

        private static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    token = JToken.ReadFrom(reader);
                    // Anything but white space after the value is an error, as in Unity.
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            throw new JsonReaderException("Unexpected content after the JSON value.");
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (!(token is JObject obj))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return obj;
        }

        // ---------------------------------------------------------------- which fields Unity serialises

        private static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialised fields of a type, base classes first.</summary>
        internal static FieldInfo[] GetSerializedFields(Type type)
        {
            lock (sFields)
            {
                if (sFields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                List<FieldInfo> result = new List<FieldInfo>();
                HashSet<string> names = new HashSet<string>();
                foreach (Type t in chain)
                {
                    if (t.Assembly == typeof(JsonUtility).Assembly && typeof(Object).IsAssignableFrom(t))
                    {
                        // the engine's own state (Behaviour.enabled...) is not part of a script's JSON
                        continue;
                    }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        if (f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                        {
                            // auto-property backing fields
                            continue;
                        }
                        bool serializeField = f.IsDefined(typeof(SerializeField), true);
                        if (!f.IsPublic && !serializeField)
                        {
                            continue;
                        }
                        if (!IsSerializableType(f.FieldType, true))
                        {
                            continue;
                        }
                        if (!names.Add(f.Name))
                        {
                            continue;
                        }
                        result.Add(f);
                    }
                }
                FieldInfo[] array = result.ToArray();
                sFields[type] = array;
                return array;
            }
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (IsList(type))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum)
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type == typeof(decimal) || type == typeof(DateTime))
            {
                return false;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if ((type.IsArray && type.GetArrayRank() == 1) || IsList(type))
            {
                // Unity does not serialise nested collections (List<List<T>>, T[][]).
                return allowCollection && IsSerializableType(ElementType(type), false);
            }
            if (type.IsArray || type.IsInterface || type.IsAbstract || type.IsPointer || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsGenericType && !type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                // Dictionary, HashSet, Queue...
                return false;
            }
            if (type.IsGenericTypeDefinition)
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        // ---------------------------------------------------------------- writing

        private static void WriteObject(JsonWriter writer, object obj, Type type, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in GetSerializedFields(type))
            {
                if (depth >= kMaxDepth && IsNestedObjectType(f.FieldType))
                {
                    continue;
                }
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType, depth);
            }
            writer.WriteEndObject();
        }

        private static bool IsNestedObjectType(Type type)
        {
            if (type.IsArray || IsList(type))
            {
                return IsNestedObjectType(ElementType(type));
            }
            return !(type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type));
        }

        private static void WriteValue(JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteValue((string)value ?? "");
            }
            else if (type.IsEnum)
            {
                writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float))
            {
                writer.WriteValue((float)value);
            }
            else if (type == typeof(double))
            {
                writer.WriteValue((double)value);
            }
            else if (type == typeof(bool))
            {
                writer.WriteValue((bool)value);
            }
            else if (type == typeof(char))
            {
                writer.WriteValue((int)(char)value);
            }
            else if (type.IsPrimitive)
            {
                if (type == typeof(ulong))
                {
                    writer.WriteValue((ulong)value);
                }
                else
                {
                    writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                Object o = value as Object;
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                // A destroyed object counts as missing, as with Unity's null.
                writer.WriteValue(o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (type.IsArray || IsList(type))
            {
                Type element = ElementType(type);
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        if (depth + 1 >= kMaxDepth && IsNestedObjectType(element))
                        {
                            break;
                        }
                        WriteValue(writer, item, element, depth + 1);
                    }
                }
                writer.WriteEndArray();
            }
            else
            {
                if (value == null)
                {
                    value = CreateInstance(type);
                }
                WriteObject(writer, value, type, depth + 1);
            }
        }

        // ---------------------------------------------------------------- reading

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return ctor.Invoke(null);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>Sets the fields named in the JSON object; the others keep their values. Returns the object (boxed for structs).</summary>
        private static object ReadObject(JObject json, object target, Type type, int depth)
        {
            foreach (FieldInfo f in GetSerializedFields(type))
            {
                if (!json.TryGetValue(f.Name, StringComparison.Ordinal, out JToken token))
                {
                    continue;
                }
                if (depth >= kMaxDepth && IsNestedObjectType(f.FieldType))
                {
                    continue;
                }
                object current = f.GetValue(target);
                if (TryReadValue(token, f.FieldType, current, depth, out object value))
                {
                    f.SetValue(target, value);
                }
            }
            return target;
        }

        private static bool TryReadValue(JToken token, Type type, object current, int depth, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                if (token.Type == JTokenType.String)
                {
                    value = (string)token;
                    return true;
                }
                if (token.Type == JTokenType.Null)
                {
                    value = "";
                    return true;
                }
                if (token is JValue v && v.Value != null)
                {
                    value = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                    return true;
                }
                return false;
            }
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                {
                    value = Enum.ToObject(type, Convert.ToInt64((double)token));
                    return true;
                }
                return false;
            }
            if (type == typeof(bool))
            {
                if (token.Type == JTokenType.Boolean)
                {
                    value = (bool)token;
                    return true;
                }
                if (token.Type == JTokenType.Integer)
                {
                    value = (long)token != 0;
                    return true;
                }
                return false;
            }
            if (type.IsPrimitive)
            {
                if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float)
                {
                    return false;
                }
                try
                {
                    if (type == typeof(float))
                    {
                        value = (float)(double)token;
                    }
                    else if (type == typeof(double))
                    {
                        value = (double)token;
                    }
                    else if (type == typeof(char))
                    {
                        value = (char)(long)token;
                    }
                    else if (token.Type == JTokenType.Float)
                    {
                        value = Convert.ChangeType(Math.Truncate((double)token), type, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                catch (Exception e) when (e is OverflowException || e is InvalidCastException || e is FormatException)
                {
                    return false;
                }
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // References to scene objects cannot be resolved from JSON here.
                value = null;
                return true;
            }
            if (type.IsArray || IsList(type))
            {
                if (!(token is JArray array))
                {
                    return false;
                }
                Type element = ElementType(type);
                List<object> items = new List<object>();
                foreach (JToken itemToken in array)
                {
                    object fresh = element.IsValueType ? Activator.CreateInstance(element) : null;
                    if (element != typeof(string) && !element.IsPrimitive && !element.IsEnum && !typeof(Object).IsAssignableFrom(element))
                    {
                        fresh = CreateInstance(element);
                    }
                    if (TryReadValue(itemToken, element, fresh, depth + 1, out object item))
                    {
                        items.Add(item);
                    }
                    else
                    {
                        items.Add(element == typeof(string) ? "" : fresh);
                    }
                }
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.SetValue(items[i], i);
                    }
                    value = result;
                }
                else
                {
                    IList list = (IList)Activator.CreateInstance(type);
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                    value = list;
                }
                return true;
            }
            if (token is JObject obj)
            {
                object target = current ?? CreateInstance(type);
                value = ReadObject(obj, target, type, depth + 1);
                return true;
            }
            return false;
        }
    }
}
