using System;
using System.Linq;
using UnityEngine;

namespace Localization {
    public enum LanguageCode {
        ENG,
        KO,
        ZH_CN
    }

    public static class LanguageCodeExtensions {
        /// <summary>
        /// The code named by the text (any case, '-' read as '_') or by its two-letter ISO name. Any
        /// other text gives a value that is no language.
        /// </summary>
        public static LanguageCode GetLanguageEnum(this string text) {
            var name = (text ?? string.Empty).Replace('-', '_');
            var code = Enum.GetNames(typeof(LanguageCode)).FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (code != null) {
                return (LanguageCode)Enum.Parse(typeof(LanguageCode), code);
            }

            switch (name.ToLowerInvariant()) {
                case "en":
                    return LanguageCode.ENG;
                case "ko":
                    return LanguageCode.KO;
                case "zh":
                    return LanguageCode.ZH_CN;
            }

            return (LanguageCode)(-1);
        }

        public static LanguageCode LanguageNameToCode(this SystemLanguage language) {
            switch (language) {
                case SystemLanguage.Korean:
                    return LanguageCode.KO;
                case SystemLanguage.Chinese:
                    return LanguageCode.ZH_CN;
                default:
                    return LanguageCode.ENG;
            }
        }
    }
}
