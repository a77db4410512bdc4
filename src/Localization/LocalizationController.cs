using Logs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using FullSerializer;
using Localization;
using Mono.Csv;
using UnityEngine;
using UnityEngine.UI;


public static class LC {
    public static string T(string key) {
        var result = Language.GetByKey(key);

        if (string.IsNullOrEmpty(result)) {
            result = (!string.IsNullOrEmpty(key)) ? (key) : (string.Empty);
        }

        return result;
    }

    public static bool HasKey(string key) {
        return Language.Has(key);
    }

    public static string T(string key, params object[] args) {
        var result = Language.GetByKey(key);

        if (string.IsNullOrEmpty(result)) {
            result = key + " ";
            for (var i = 0; i < args.Length; i++) {
                result = result + "{" + i + "}" + " ";
            }
        }

        return string.Format(result, args);
    }
}

namespace Localization {
    public static class CultureInfoHelper {
        static CultureInfoHelper() {
            CultureInfo[] specific = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            CultureInfo[] neutral = CultureInfo.GetCultures(CultureTypes.NeutralCultures);

            foreach (var neutralCulture in neutral) {
                List<CultureInfo> cultures = new List<CultureInfo>();

                foreach (var specificCulture in specific) {
                    if (specificCulture.Parent.Equals(neutralCulture)) {
                        cultures.Add(specificCulture);
                    }
                }

                specificCulturesWithNeutral.Add(neutralCulture, cultures);
            }
        }

        private static readonly Dictionary<CultureInfo, List<CultureInfo>> specificCulturesWithNeutral = new Dictionary<CultureInfo, List<CultureInfo>>();


        public static CultureInfo GetFirstSpecificCultureForCulture(string name) {
            var nameToLower = name.ToLowerInvariant();
            var parts       = nameToLower.Split('-');
            var neutralname = parts[0];
            var part2       = parts.Length > 1 ? parts[1] : null;

            foreach (var pair in specificCulturesWithNeutral) {
                if (pair.Key.Name.ToLowerInvariant() == neutralname) {
                    if (pair.Value.Count == 0) {
                        Debug.LogErrorFormat("Neutral culture does not contains any specific cultures: {0}", neutralname);
                        break;
                    }

                    if (part2 != null) {
                        foreach (var culture in pair.Value) {
                            if (culture.Name.ToLowerInvariant() == nameToLower) {
                                return culture;
                            }
                        }

                        Debug.LogWarningFormat("Neutral culture '{0}' does not contains specific culture : {1}, returning first found", neutralname, part2);
                    }

                    return pair.Value[0];
                }
            }

            Debug.LogWarningFormat("Can't find neutral culture with name: {0}, returning current culture", neutralname);
            return CultureInfo.CurrentCulture;
        }
    }
}

namespace LogModuleConfigs
{
    public class Language : LogModuleConfigFromLogSettings<Language> { }
}

namespace Localization {
    public static class LanguageSettings {
        public const string assetBundle = "localization_Languages";
        public const string basePath = "Assets/ArtResources/Localization";


        public static string GetSettingsAssetPath(bool fromAssetBundle) {
            if (fromAssetBundle)
                return $"{basePath}/Resources/LocalizationSettings.asset";

            return $"LocalizationSettings";
        }

        public static string storeVersion = string.Empty;
    }

    public static class Language {
        private class Log : LogModule<LogModuleConfigs.Language>{ }

        private const string LastLanguageKey       = "Localization_LastLanguage";
        private const string LastSystemLanguageKey = "Localization_SystemLastLanguage";

        public static event Action OnSwitchLangauge;

        private static LocalizationSettings settings = null;

        public static LocalizationSettings Settings {
            get {
                if (!settings) {
                    settings = Resources.Load<LocalizationSettings>(LanguageSettings.GetSettingsAssetPath(false));
                }

                return settings;
            }
        }

        private static List<LanguageCode> AvailableLanguages;
        private static LanguageDictionary Dictionary = new LanguageDictionary();
        private static Func<LanguageCode, List<LanguageString>> getStringsDelegate;

        public static bool SwitchLanguage(string langCode) {
            return SwitchLanguage(langCode.GetLanguageEnum());
        }

        public static bool SwitchLanguage(LanguageCode code) {
            if (AvailableLanguages.Contains(code)) {
                DoSwitch(code);
                return true;
            }


            Log.e(
                $"Could not switch from language {Dictionary.LanguageCode} to {code}");
            Log.e(
                $"Please verify that you have the file: /Languages/Texts/{code}");

            Debug.Break();
            return false;
        }

        static Language() {
            LoadAvailableLanguages();

            if (Settings == null) {
                Log.e("Settings file not exist!");
                return;
            }

            if (Application.isEditor) {
                if (AvailableLanguages.Contains(Settings.InEditorLangCode)) {
                    SwitchLanguage(Settings.InEditorLangCode);
                    return;
                }
            }

            if (TrySetSystemLanguage()) {
                return;
            }

            var prevLanguage = PlayerPrefs.GetString(LanguageSettings.storeVersion + LastLanguageKey).ParseAsEnum(Settings.DefaultLangCode);
            if (AvailableLanguages.Contains(prevLanguage)) {
                SwitchLanguage(prevLanguage);
            } else {
                Log.e($"Please check support for this language: {prevLanguage}");
                SwitchLanguage(Settings.DefaultLangCode);
            }
        }

        /// <summary>
        /// Trys the set system language.
        /// </summary>
        /// <returns><c>true</c>, if set system language was successful, <c>false</c> otherwise.</returns>
        private static bool TrySetSystemLanguage() {
            var   lang    = Settings.DefaultLangCode;

            if (Settings.UseSystemLanguagePerDefault) {
                var sysLanguage = Application.systemLanguage.LanguageNameToCode();
                if (sysLanguage == LanguageCode.ENG) {
                    var cult = CultureInfo.CurrentCulture;
                    var name = cult.TwoLetterISOLanguageName;
                    if (name != "iv") {
                        sysLanguage = name.GetLanguageEnum();
                    }
                }

                if (AvailableLanguages.Contains(sysLanguage)) {
                    lang = sysLanguage;
                }

                var overrideLangName = PlayerPrefs.GetString(LanguageSettings.storeVersion + LastSystemLanguageKey, string.Empty);

                if (overrideLangName != lang.ToString() && AvailableLanguages.Contains(lang)) {
                    PlayerPrefs.SetString(LanguageSettings.storeVersion + LastSystemLanguageKey, lang.ToString());
                    PlayerPrefs.SetString(LanguageSettings.storeVersion + LastLanguageKey,        lang.ToString());

                    SwitchLanguage(lang);
                    return true;
                }
            }

            return false;
        }

        public static List<LanguageCode> GetAvailableLangauges() {
            return AvailableLanguages.ToList();
        }

        public static Func<LanguageCode, List<LanguageString>> GetStringsDelegate {
            get {
                return getStringsDelegate;
            }
            set {
                getStringsDelegate = value;
                Dictionary.Update(getStringsDelegate.SafeInvoke(Dictionary.LanguageCode));
            }
        }

        static void LoadAvailableLanguages() {
            AvailableLanguages = new List<LanguageCode>();

            if (!Settings) {
                Log.e("Languages not available");
                return;
            }

            AvailableLanguages = Settings.AvailableLanguges.ToList();
        }

        public static CultureInfo CurrentCultureInfo { get; private set; }

        static void DoSwitch(LanguageCode newLang) {
            PlayerPrefs.SetString(LanguageSettings.storeVersion + LastLanguageKey, newLang.ToString());

            Dictionary.Load(newLang, GetStringsDelegate);
            var culture    = Dictionary.LanguageCode.ToString().Replace('_', '-');
            CurrentCultureInfo = CultureInfoHelper.GetFirstSpecificCultureForCulture(culture);
            var localizedAssets = UnityEngine.Object.FindObjectsOfType(typeof(LocalizedAsset));

            foreach (LocalizedAsset localObj in localizedAssets) {
                localObj.RefreshLocalization();
            }

            OnSwitchLangauge.SafeInvoke();
        }

        public static LanguageCode CurrentLanguage() {
            return Dictionary.LanguageCode;
        }

        public static bool IsHieroglyphs() {
            switch (Dictionary.LanguageCode) {
                case LanguageCode.ZH_CN:
                    return true;
                case LanguageCode.KO:
                    return true;
            }

            return false;
        }

        public static IEnumerable<string> GetMissingLocalization() {
            return Dictionary.GetMissingLocalization();
        }

        public static string GetById(int id) {
            return Dictionary.GetById(id);
        }

        public static string GetByKey(string key) {
            return Dictionary.GetByKey(key);
        }

        public static string GetKeyById(int id) {
            return Dictionary.GetKeyById(id);
        }

        public static bool Has(int id) {
            return Dictionary.Has(id);
        }

        public static bool Has(string key) {
            return Dictionary.Has(key);
        }
    }

    public class LanguageString {
        public int    Id;
        public string Key;
        public string Value;
    }

    public class LanguageDictionary {
        private Dictionary<string, string> StringsByKey  = new Dictionary<string, string>();
        private Dictionary<int, string>    StringsById   = new Dictionary<int, string>();
        private Dictionary<int, string>    KeyById       = new Dictionary<int, string>();

        private HashSet<string> EmptyStringsByKey = new HashSet<string>();
        private HashSet<int>    EmptyStringsById  = new HashSet<int>();

        public LanguageCode LanguageCode { get; private set; }

        LocalizationSettings Settings => Localization.Language.Settings;

        public string GetById(int id) {
            string result = null;
            if (StringsById.TryGetValue(id, out result)) {
                return result;
            }

            EmptyStringsById.Add(id);

            return string.Empty;
        }

        public string GetKeyById(int id) {
            return KeyById.TryGetOrDefault(id);
        }

        public string GetByKey(string key) {
            if (key == null) {
                return string.Empty;
            }

            string result = null;
            if (StringsByKey.TryGetValue(key, out result)) {
                return result;
            }

            EmptyStringsByKey.Add(key);

            return string.Empty;
        }

        public bool Has(int id) {
            return StringsById != null && StringsById.ContainsKey(id);
        }

        public bool Has(string key) {
            return StringsByKey != null && StringsByKey.ContainsKey(key);
        }

        public IEnumerable<string> GetMissingLocalization() {
            foreach (var e in EmptyStringsByKey) {
                yield return e;
            }

            foreach (var e in EmptyStringsById) {
                yield return "id: " + e;
            }
        }

        public void LogErrors() {
            foreach (var e in EmptyStringsByKey) {
                Logger.Log.e("Not found localization for key {0}. language {1}", e, LanguageCode);
            }

            foreach (var e in EmptyStringsById) {
                Logger.Log.e("Not found localization for id {0}. language {1}", e, LanguageCode);
            }
        }

        public void Update(List<LanguageString> strings) {
            if (strings != null) {
                foreach (var content in strings) {
                    if (!string.IsNullOrEmpty(content.Key)) {
                        StringsByKey[content.Key] = content.Value;
                    }

                    if (content.Id != 0) {
                        StringsById[content.Id] = content.Value;
                        KeyById[content.Id]     = content.Key;
                    }
                }
            }
        }

        public void Load(LanguageCode code, Func<LanguageCode, List<LanguageString>> getStrings = null) {
            LogErrors();
            EmptyStringsByKey.Clear();
            EmptyStringsById.Clear();

            LanguageCode = code;
            StringsByKey.Clear();
            StringsById.Clear();

#if UNITY_EDITOR
            if (Application.isEditor && !Settings.ForceLoadFromTexts) {
                LoadSre2Text();
            } else
#endif
            {
                string file = GetLanguageFileContents(false);
                if (!string.IsNullOrEmpty(file)) {
                    StringsByKey = FullSerializer.Json.Deserialize<Dictionary<string, string>>(file, null);
                } else {
                    Logger.Log.e("Failed load text by keys for language {0}", LanguageCode);
                }

                file = GetLanguageFileContents();
                if (!string.IsNullOrEmpty(file)) {
                    var stringsByIdFromResources = FullSerializer.Json.Deserialize<Dictionary<string, string>>(file, null);

                    foreach (var kvp in stringsByIdFromResources) {
                        StringsById.Add(int.Parse(kvp.Key), kvp.Value);
                    }
                } else {
                    Logger.Log.e("Failed load text by ids for language {0}", LanguageCode);
                }

                {
                    var path = Path.Combine(Application.streamingAssetsPath, $"Localization/{LanguageCode}.csv");

                    TryLoadFromFile(path);

                    path = Path.Combine(Application.persistentDataPath, $"Localization/{LanguageCode}.csv");

                    TryLoadFromFile(path);

                    Update(getStrings.SafeInvoke(code));
                }
            }
        }

        void LoadSre2Text() {
#if UNITY_EDITOR
            var m_Doc = new XmlDocument();
            m_Doc.XmlResolver = null;
            var path  = Path.Combine(Application.dataPath, Settings.Sre2FilePath);
            m_Doc.Load(path);

            var stringNodes = m_Doc.GetElementsByTagName("string");
            for (int i = 0; i < stringNodes.Count; i++) {
                AddSre2Content(stringNodes.Item(i));
            }
#endif
        }

        void AddSre2Content(XmlNode xNode) {
            var id       = xNode.Attributes.GetNamedItem("id").Value;
            var key      = xNode.Attributes.GetNamedItem("alias").Value;
            var intId    = int.Parse(id);
            var linkStr  = xNode.Attributes.GetNamedItem("link").Value;
            var link     = 0;
            KeyById[intId] = key;

            if (!string.IsNullOrEmpty(linkStr)) {
                link = int.Parse(linkStr);
            }

            string val = null;
            foreach (XmlNode child in xNode.ChildNodes) {
                if (child.LocalName.Equals("text")) {
                    var lang = child.Attributes.GetNamedItem("language").Value;
                    if (lang.GetLanguageEnum() == LanguageCode) {
                        val = link <= 0 
                            ? child.Attributes.GetNamedItem("value").Value 
                            : "->" + link;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(val)) {
                val = $"#{intId}#{key}";
            }

            StringsById.Add(intId, val);

            if (!string.IsNullOrEmpty(key)) {
                if (StringsByKey.ContainsKey(key)) {
                    Logger.Log.e("Key {0} already exists for id {1}", key, intId);
                } else {
                    StringsByKey.Add(key, val);
                }
            }
        }

        string GetLanguageFileContents(bool byId= true) {
            var textFile = Resources.Load<TextAsset>($"{LanguageCode}_{(byId?"byId":"byKey")}");
            return textFile ? textFile.text : null;
        }

        void TryLoadFromFile(string filePath) {
            if (File.Exists(filePath)) {
                var sheetMap = CsvFileReader.ReadAll(filePath, Encoding.UTF8);

                foreach (var sheet in sheetMap) {
                    if (sheet.Count > 1) {
                        int intId = 0;

                        if (int.TryParse(sheet[0], out intId)) {
                            StringsById[intId] = sheet[1];
                        }
                    } else if(sheet.Count == 1) {
                        Logger.Log.e(sheet[0]);
                    }
                }
            }
        }
    }
}
