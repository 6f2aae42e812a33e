using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
    /// <summary>
    /// Gives the UI texts of the current language from their keys ("[WRONG_PWD]"). The tables are
    /// the TextAssets Resources/Localization/fr and Resources/Localization/eng.
    /// Texts already on screen follow a switch: every TMP_Text and Text of the scene (active or
    /// not) whose text is a key, or a text this manager gave (the very string, see Translate), is
    /// rewritten in the new language. Any other text (a name, a typed value) is left as it is.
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

        const string DEFAULT_LANGUAGE = "fr";
        const string RESOURCES_FOLDER = "Localization/";

        public string CurrentLanguage { get; private set; }

        /// <summary>
        /// Key to text in the current language.
        /// </summary>
        Dictionary<string, string> mValues = new Dictionary<string, string>();
        /// <summary>
        /// The tables of the languages loaded so far, so that a language loaded again gives the
        /// same strings.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> mTables = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Text to key, for every language loaded so far: finds the key of a text already shown.
        /// Compared by reference, not by content: see Translate.
        /// </summary>
        Dictionary<string, string> mKeysByValue = new Dictionary<string, string>(ReferenceEqualityComparer.Instance);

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
            Dictionary<string, string> table;
            if (mTables.TryGetValue(lang, out table))
            {
                mValues = table;
                CurrentLanguage = lang;
                return true;
            }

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
            }

            mTables[lang] = mValues;
            CurrentLanguage = lang;
            return true;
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
        /// A key, or a text this manager gave, gives the current language's text; any other text
        /// is left as it is. A given text is known by reference, not by content: a label keeps the
        /// very string of the table that GetValue or TranslateTexts gave it (Instantiate copies the
        /// reference), whereas a name from the database or a typed value is another string even
        /// when it reads the same ("Fermer"), so data is never rewritten. A text built from a
        /// format value ("{0} / {1} espaces") is another string too: its owner builds it again when
        /// its panel is shown or refreshed.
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

            return text;
        }

        #endregion
    }
}
