// Stand-in for Unity's Resources and TextAsset (UnityEngine.CoreModule): assets are files under
// <program folder>/Resources/, named by their path without extension, as in a Unity project's Resources folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file as a Unity asset.</summary>
    public class TextAsset : Object
    {
        [SerializeField] private byte[] m_Bytes = new byte[0];

        internal static TextAsset FromBytes(byte[] bytes, string name)
        {
            TextAsset asset = new TextAsset();
            asset.m_Bytes = bytes ?? new byte[0];
            asset.name = name;
            return asset;
        }

        /// <summary>The bytes read as UTF-8 (a byte order mark is skipped).</summary>
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        // Unity imports these as text assets.
        private static readonly string[] sTextExtensions =
        {
            ".txt", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".yml", ".bytes", ".fnt", ".md",
        };

        // Loaded assets are kept, so that loading twice gives the same object, as in Unity.
        private static readonly Dictionary<(string, Type), Object> sCache = new Dictionary<(string, Type), Object>();

        /// <summary>The folder the assets are read from: &lt;program folder&gt;/Resources.</summary>
        public static string RootFolder { get; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>
        /// The asset at path (relative to the Resources folder, without extension, '/' separated) of the type asked:
        /// TextAsset for text files. Null when there is none.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            lock (sCache)
            {
                if (sCache.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null)
                {
                    return cached;
                }
                Object loaded = LoadFromDisk(path, systemTypeInstance);
                if (loaded != null)
                {
                    sCache[(path, systemTypeInstance)] = loaded;
                }
                return loaded;
            }
        }

        private static Object LoadFromDisk(string path, Type type)
        {
            string basePath = Path.Combine(RootFolder, path.Replace('/', Path.DirectorySeparatorChar));
            string directory = Path.GetDirectoryName(basePath);
            string fileName = Path.GetFileName(basePath);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            List<string> candidates = Directory.GetFiles(directory)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), fileName, StringComparison.Ordinal))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
            foreach (string file in candidates)
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                string name = Path.GetFileNameWithoutExtension(file);
                bool isText = sTextExtensions.Contains(ext);
                if (isText && (type == typeof(TextAsset) || type == typeof(Object)))
                {
                    return TextAsset.FromBytes(File.ReadAllBytes(file), name);
                }
            }
            return null;
        }
    }
}
