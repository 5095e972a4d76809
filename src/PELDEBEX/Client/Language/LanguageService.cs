using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PELDEBEX.Client.Language
{
    public delegate void LanguageChangedDlg(object sender, string newLanguage);

    /// <summary>
    /// The texts of the client in the current language. They are read from the strings file of the language
    /// (Strings.{language}.txt, lines "key=value", "\n" for a line break); a key the language lacks is read
    /// from the default language, an unknown key is shown as it is.
    /// </summary>
    public static class LanguageService
    {
        #region Fields

        public const string DefaultLanguage = "en";

        private static readonly Dictionary<string, string> s_defaultStrings = Load(DefaultLanguage);
        private static Dictionary<string, string> s_strings = s_defaultStrings;
        private static string s_language = DefaultLanguage;

        #endregion

        #region Events

        public static event LanguageChangedDlg OnLanguageChanged;

        public static event LanguageChangedDlg LanguageChanged;

        #endregion

        #region Properties

        /// <summary>
        /// the current language; setting another one raises OnLanguageChanged and LanguageChanged
        /// </summary>
        public static string Language
        {
            get { return s_language; }
            set
            {
                if (value == s_language)
                    return;

                s_strings = Load(value);
                s_language = value;

                LanguageChangedDlg handler = OnLanguageChanged;
                if (handler != null)
                    handler(null, value);
                handler = LanguageChanged;
                if (handler != null)
                    handler(null, value);
            }
        }

        #endregion

        #region Methods

        public static string GetString(string key)
        {
            string text;
            if (key != null && (s_strings.TryGetValue(key, out text) || s_defaultStrings.TryGetValue(key, out text)))
                return text;
            return key;
        }

        public static string GetString(string key, params object[] args)
        {
            return string.Format(GetString(key), args);
        }

        /// <summary>
        /// reads the strings file of a language
        /// </summary>
        private static Dictionary<string, string> Load(string language)
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Strings." + language + ".txt");
            if (stream == null)
                throw new FileNotFoundException("No strings file for the language " + language);

            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0 && !line.StartsWith("#"))
                        strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
                }
            }
            return strings;
        }

        #endregion
    }

    /// <summary>
    /// language keys of the PELDEBEX.Library panels
    /// </summary>
    public static class LanguageConstant
    {
        public const string MSG_CANNOT_LOAD_ENTITY = "Msg.CannotLoadEntity";
        public const string CAPTION_ERROR = "Caption.Error";
        public const string STEP_LOAD_DATA = "Step.LoadData";
        public const string LOGIN_CAPTION_ERROR = "Caption.LoginError";
        public const string MSG_LOAD_TREE_FAIL = "Failed to load the {0} list";
        public const string MSG_MERGE_FAIL = "Msg.MergeFail";
    }
}
