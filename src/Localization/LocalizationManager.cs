using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
    /// <summary>
    /// Gives the UI texts of the current language from their keys ("[WRONG_PWD]"). The tables are
    /// the TextAssets Resources/Localization/fr and Resources/Localization/eng.
    /// Texts already on screen follow a switch: every TMP_Text and Text of the scene (active or
    /// not) whose text is a key, or a text this manager gave in a language loaded before, is
    /// rewritten in the new language. Texts built from a format key ("{0} / {1} ...") are matched
    /// too and rebuilt with the same values.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        [Serializable]
        class LocalizationEntry
        {
            public string Key;
            public string Value;
        }

        [Serializable]
        class LocalizationData
        {
            public List<LocalizationEntry> Entries;
        }

        /// <summary>
        /// A format value ("{0} / {1} espaces") turned into a pattern that finds its values back in
        /// a text built from it.
        /// </summary>
        class FormatPattern
        {
            public Regex Pattern;
            public string Key;
            public int NbArgs;
        }

        const string DEFAULT_LANGUAGE = "fr";
        const string RESOURCES_FOLDER = "Localization/";

        public string CurrentLanguage { get; private set; }

        /// <summary>
        /// Key to text in the current language.
        /// </summary>
        Dictionary<string, string> mValues = new Dictionary<string, string>();
        /// <summary>
        /// Text to key, for every language loaded so far: finds the key of a text already shown.
        /// </summary>
        Dictionary<string, string> mKeysByValue = new Dictionary<string, string>();
        /// <summary>
        /// Format values of every language loaded so far, by their text.
        /// </summary>
        Dictionary<string, FormatPattern> mFormats = new Dictionary<string, FormatPattern>();

        #region static
        private static LocalizationManager mInstance;
        public static LocalizationManager Get
        {
            get
            {
                return mInstance;
            }
        }

        private void Awake()
        {
            if (mInstance != null && mInstance != this)
            {
                Destroy(gameObject);
                return;
            }
            else if (mInstance == null)
                mInstance = this;

            // The default table is ready before any Start, so GetValue works from the first frame;
            // MainManager then switches to the language saved in the config.
            LoadLanguage(DEFAULT_LANGUAGE);
        }
        #endregion

        /// <summary>
        /// Runs after every Awake, once the scene's texts exist: static labels whose text is a key
        /// get their translation.
        /// </summary>
        private void Start()
        {
            TranslateTexts();
        }

        #region Public

        /// <summary>
        /// The text of the key in the current language; an unknown key (a raw error message, a
        /// media name) is returned as it is. Never null.
        /// </summary>
        public string GetValue(string key)
        {
            if (key == null)
                return "";

            string value;
            if (mValues.TryGetValue(key, out value))
                return value;
            return key;
        }

        public bool IsValid(string key)
        {
            return !string.IsNullOrEmpty(key) && mValues.ContainsKey(key);
        }

        /// <summary>
        /// "fr" or "eng". An unknown or empty language keeps the current one.
        /// </summary>
        public void SwitchLocalization(string lang)
        {
            if (string.IsNullOrEmpty(lang))
                return;

            if (lang != CurrentLanguage && !LoadLanguage(lang))
                return;

            TranslateTexts();
        }

        #endregion

        #region Private

        bool LoadLanguage(string lang)
        {
            TextAsset asset = Resources.Load<TextAsset>(RESOURCES_FOLDER + lang);
            if (asset == null)
            {
                Debug.LogError("Localization file not found: " + RESOURCES_FOLDER + lang);
                return false;
            }

            LocalizationData data = null;
            try
            {
                data = JsonUtility.FromJson<LocalizationData>(asset.text);
            }
            catch (Exception e)
            {
                Debug.LogError("Localization file " + lang + " is not valid: " + e.Message);
            }
            if (data == null || data.Entries == null)
                return false;

            mValues = new Dictionary<string, string>();
            foreach (LocalizationEntry entry in data.Entries)
            {
                if (string.IsNullOrEmpty(entry.Key) || entry.Value == null)
                    continue;

                mValues[entry.Key] = entry.Value;
                if (!mKeysByValue.ContainsKey(entry.Value))
                    mKeysByValue.Add(entry.Value, entry.Key);
                AddFormat(entry.Key, entry.Value);
            }

            CurrentLanguage = lang;
            return true;
        }

        /// <summary>
        /// "{0} / {1} espaces" gives ^(?&lt;a0&gt;.*?)\ /\ (?&lt;a1&gt;.*?)\ espaces$. A value with
        /// no fixed text around its placeholders would match anything, so it is left out.
        /// </summary>
        void AddFormat(string key, string value)
        {
            if (mFormats.ContainsKey(value) || !Regex.IsMatch(value, @"\{\d+\}"))
                return;
            if (Regex.Replace(value, @"\{\d+\}", "").Trim().Length == 0)
                return;

            int nbArgs = 0;
            foreach (Match match in Regex.Matches(value, @"\{(\d+)\}"))
                nbArgs = Math.Max(nbArgs, int.Parse(match.Groups[1].Value) + 1);

            // Regex.Escape turns "{" into "\{" and leaves "}" as it is.
            string pattern = Regex.Replace(Regex.Escape(value), @"\\\{(\d+)}", "(?<a$1>.*?)");
            mFormats.Add(value, new FormatPattern
            {
                Pattern = new Regex("^" + pattern + "$", RegexOptions.Singleline),
                Key = key,
                NbArgs = nbArgs
            });
        }

        void TranslateTexts()
        {
            foreach (TMP_Text text in FindObjectsOfType<TMP_Text>(true))
            {
                string translated = Translate(text.text);
                if (translated != text.text)
                    text.text = translated;
            }

            foreach (Text text in FindObjectsOfType<Text>(true))
            {
                string translated = Translate(text.text);
                if (translated != text.text)
                    text.text = translated;
            }
        }

        /// <summary>
        /// A key, or a text of a language loaded before, gives the current language's text; any
        /// other text (a name, a typed value) is left as it is.
        /// </summary>
        string Translate(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            if (mValues.ContainsKey(text))
                return mValues[text];

            string key;
            if (mKeysByValue.TryGetValue(text, out key))
                return GetValue(key);

            foreach (FormatPattern format in mFormats.Values)
            {
                Match match = format.Pattern.Match(text);
                if (!match.Success)
                    continue;

                object[] args = new object[format.NbArgs];
                for (int i = 0; i < format.NbArgs; i++)
                    args[i] = match.Groups["a" + i].Value;
                return string.Format(GetValue(format.Key), args);
            }

            return text;
        }

        #endregion
    }
}
