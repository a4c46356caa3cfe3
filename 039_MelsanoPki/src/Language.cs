using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;

namespace Melsano.Pki {
    /// <summary>
    /// Class for handling message language.
    /// </summary>
    public class Language {

        private static List<System.Globalization.CultureInfo> _SupportedLanguages;

        private static System.Globalization.CultureInfo langCode = null;

        /// <summary>
        /// Language culture info for the US English.
        /// </summary>
        public static readonly System.Globalization.CultureInfo US = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// Language culture info for the Brazilian Portuguese.
        /// </summary>
        public static readonly System.Globalization.CultureInfo BR = new System.Globalization.CultureInfo("pt-BR");

        /// <summary>
        /// Language culture info for the Spanish
        /// </summary>
        public static readonly System.Globalization.CultureInfo ES = new System.Globalization.CultureInfo("es-ES");

        /// <summary>
        /// Static initializations
        /// </summary>
        static Language() {
            // The list must be assigned before loadBundles runs, because loading iterates
            // SupportedLanguages to build one bundle per culture.
            SupportedLanguages = new List<System.Globalization.CultureInfo>() { US, BR, ES };
            loadBundles();
        }

        /// <summary>
        /// Gets the languages supported for messages.
        /// </summary>
        public static List<System.Globalization.CultureInfo> SupportedLanguages {
            get {
                return _SupportedLanguages;
            }
            private set {
                _SupportedLanguages = value;
            }
        }

        /// <summary>
        /// Gets the culture currently used for messages.
        /// </summary>
        public static System.Globalization.CultureInfo Culture {
            get {
                return getSupportedCultureInfo();
            }
        }


        /// <summary>
        /// Forces the usage of a specific culture by setting the thread culture.
        /// </summary>
        /// <param name="cultureInfo">The culture</param>
        public static void SetCultureInfo(System.Globalization.CultureInfo cultureInfo) {
            // Matching is by culture name, so a new CultureInfo("pt-BR") instance is accepted even
            // though it is not the same object as BR. A null argument throws here.
            if (!SupportedLanguages.Any(c => c.Name == cultureInfo.Name)) {
                throw new NotSupportedException(string.Format(t.A(1625920872) /* "Language {0} is not supported." */, cultureInfo.Name));
            }

            // Once set, this culture overrides the thread culture for every thread, because
            // langCode is static.
            langCode = cultureInfo;
        }


        internal static string GetString(string key, params object[] parameters) {
            return getStringFormatted(getSupportedCultureInfo(), key, parameters);
        }

        /// <summary>
        /// Any formatting failure, such as a brace in the text that is not a placeholder or too few
        /// parameters, falls back to the unformatted resource string.
        /// </summary>
        private static string getStringFormatted(System.Globalization.CultureInfo cultureInfo, string resourceString, params object[] parameters) {
            try {
                parameters = getAdjustedParameters(parameters);

                // if string contains formatted fields, format them
                return String.Format(cultureInfo, resourceString, parameters);
            } catch {
                // can't format with string.Format(), just return the string itself
                return resourceString;
            }
        }

        /// <summary>
        /// Keys are built as "TypeName.Value", so an enum value Foo.Bar looks up "Foo.Bar". A
        /// missing key returns the key itself instead of throwing.
        /// </summary>
        internal static string GetString<T>(T key, params object[] parameters) {
            System.Globalization.CultureInfo culture = getSupportedCultureInfo();
            string keyString = String.Format(t.A(1625920848) /* "{0}.{1}" */, typeof(T).Name, key.ToString());
            // Indexing is safe here because getSupportedCultureInfo returns either a name present
            // in languageBundle or a supported language, and every supported language has a
            // bundle. A culture forced through SetCultureInfo also passed the same name check.
            var messages = languageBundle[culture.Name];
            if (!messages.ContainsKey(keyString)) {
                return keyString;
            }
            string val = null;
            try {
                // get szResourceString from Messages (on success, returns from method)
                val = messages[keyString];
                return getStringFormatted(culture, val, parameters);
            } catch {
                // szResourceString is null or any error occurred, just return
                return val == null ? keyString : val;
            }
        }

        /// <summary>
        /// DateTimeOffset arguments are shifted into PkiConfig.TimeZoneInfo before formatting, so a
        /// time of 12:00+00:00 prints as 09:00-03:00 for a UTC-3 zone. Other arguments pass through
        /// unchanged.
        /// </summary>
        private static object[] getAdjustedParameters(object[] parameters) {
            if (PkiConfig.TimeZoneInfo == null || parameters == null || !parameters.Any(p => p is DateTimeOffset))
                return parameters;

            return parameters
                .Select(p => {
                    DateTimeOffset dto;
                    if (p is DateTimeOffset)
                        dto = (DateTimeOffset)p;
                    else
                        return p;

                    return TimeZoneInfo.ConvertTime(dto, PkiConfig.TimeZoneInfo);
                })
                .ToArray();
        }

        /// <summary>
        /// Get the Language being used on Melsano PKI.
        /// Thread culture is the preferable but there is also the requirement that it needs to be a supported one.
        /// If the defined culture info is not supported, then try to use the first one with the two letter code from supported languages, or the default culture.
        /// </summary>
        /// <returns>The Culture Information</returns>
        private static System.Globalization.CultureInfo getSupportedCultureInfo() {
            // The order is: forced culture, then the exact thread culture, then the first
            // supported culture whose name contains the thread's two-letter code, then US. For
            // example, "pt-PT" resolves to BR.
            if (langCode != null) {
                return langCode;
            }

            var threadCultureInfo = Thread.CurrentThread.CurrentCulture;

            // check if culture is supported
            if (languageBundle.ContainsKey(threadCultureInfo.Name)) {
                return threadCultureInfo;
            }

            // The Contains test is a substring match on the full name, such as "es" within
            // "es-ES". It is not an exact language comparison.
            var supportedCulture = SupportedLanguages.FirstOrDefault(c => c.Name.Contains(threadCultureInfo.TwoLetterISOLanguageName));
            if (supportedCulture != null) {
                return supportedCulture;
            }

            return Language.US;
        }

        /// <summary>
        /// Looks up a message by its plain key (e.g. "ex.NoContentType"); a missing key returns
        /// the key itself, like GetString.
        /// </summary>
        internal static string Tag(string key, params object[] parameters) {
            System.Globalization.CultureInfo culture = getSupportedCultureInfo();
            var messages = languageBundle[culture.Name];
            string val;
            if (!messages.TryGetValue(key, out val)) {
                return key;
            }
            return getStringFormatted(culture, val, parameters);
        }

        private static Dictionary<string, Dictionary<string, string>> languageBundle;

        /// <summary>
        /// Each resource line is "key = value", split on the first " = " only, so values may
        /// contain further " = ". A line without the separator, or a duplicate key, fails the whole
        /// load with the culture name and line number.
        /// </summary>
        private static void loadBundles() {
            languageBundle = new Dictionary<string, Dictionary<string, string>>();

            foreach (var cultureInfo in SupportedLanguages) {
                var supportedResource = getSupportedResource(cultureInfo.Name);

                Dictionary<string, string> dictBundle = new Dictionary<string, string>();

                StringReader sr = new StringReader(supportedResource);

                int lineNumber = 0;

                try {
                    string line;
                    while ((line = sr.ReadLine()) != null) {
                        lineNumber++;

                        // skip empty lines and comment lines
                        if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line) || line.TrimStart()[0] == '#') {
                            continue;
                        }

                        // split line
                        var splt = line.Split(new string[] { " = " }, 2, StringSplitOptions.None);

                        // put in dictionary
                        dictBundle.Add(splt[0].Trim(), splt[1].TrimStart());
                    }
                } catch (Exception ex) {
                    throw new Exception(string.Format(t.A(1625921186) /* "Invalid {0}.lang, line {1}." */, cultureInfo.Name, lineNumber), ex);
                }

                languageBundle.Add(cultureInfo.Name, dictBundle);

                // The reader is only closed on success. On a parse error the wrapping exception
                // escapes the static constructor, and the class becomes unusable.
                sr.Close();
            }
        }

        /// <summary>
        /// Returns null for any culture without a resource. The StringReader in loadBundles throws
        /// on null, so every entry in SupportedLanguages needs a branch here.
        /// </summary>
        private static string getSupportedResource(string cultureInfoName) {
            if (cultureInfoName == US.Name) {
                return Resources.language_en_US;
            }

            if (cultureInfoName == BR.Name) {
                return Resources.language_pt_BR;
            }

            if (cultureInfoName == t.A(1625920796) /* "es-ES" */) {
                return Resources.language_es_ES;
            }

            return null;
        }

    }

}
