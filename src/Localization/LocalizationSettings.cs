using FullInspector;

namespace Localization {
    /// <summary>
    /// Loaded from Resources as "LocalizationSettings".
    /// </summary>
    public class LocalizationSettings : BaseScriptableObject {
        public LanguageCode InEditorLangCode { get; private set; }

        public LanguageCode DefaultLangCode { get; private set; }

        public bool UseSystemLanguagePerDefault { get; private set; }

        public LanguageCode[] AvailableLanguges { get; private set; }

        /// <summary>
        /// The .sre2 strings file, relative to Application.dataPath.
        /// </summary>
        public string Sre2FilePath { get; private set; }

        public bool ForceLoadFromTexts { get; private set; }
    }
}
