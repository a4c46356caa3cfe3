/*
 * Provides localized strings. Locale text comes from embedded resources on first use, is parsed
 * into key/value dictionaries and is cached per language, and MergeLocale can add or override
 * entries. Setting Current also changes the calling thread's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Melsano.WebPKI.API {
    public class Language {

        private static SupportedLanguages _current = SupportedLanguages.en_US;
        private static Dictionary<SupportedLanguages, Dictionary<string, string>> _localesCache = new Dictionary<SupportedLanguages, Dictionary<string, string>>();
        public static SupportedLanguages Current {
            get { return _current; }
            set {
                _current = value;
                // An enum name such as pt_BR becomes the culture name pt-BR; only the calling
                // thread's cultures change, while _current is shared by all threads.
                var culture = new CultureInfo(value.ToString().Replace('_', '-'));
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
        
        /// <summary>
        /// Matches the first two letters without regard to case, so pt-PT selects pt_BR; null or
        /// any other prefix falls back to en_US.
        /// </summary>
        public static void SetByName(string name) {
            if (name != null && name.StartsWith("pt", StringComparison.OrdinalIgnoreCase)) {
                Current = SupportedLanguages.pt_BR;
            } else if (name != null && name.StartsWith("es", StringComparison.OrdinalIgnoreCase)) {
                Current = SupportedLanguages.es_ES;
            } else if(name != null && name.StartsWith("it", StringComparison.OrdinalIgnoreCase)) {
                Current = SupportedLanguages.it_IT;
            } else {
                Current = SupportedLanguages.en_US;
            }
        }

        /// <summary>
        /// A missing key is logged and the key itself is used as the text; a formatting error is
        /// logged and the unformatted text is returned.
        /// </summary>
        public static string GetString(string key, params object[] args) {
            if (!getCurrentLocale().TryGetValue(key, out var text)) {
                Util.Log("Localized string not found for key {0} and culture {1}", key, Current);
                text = key;
            }
            try {
                return string.Format(text, args);
            } catch (Exception e) {
                Util.Log("Bug: Error formatting string {0}: {1}", text, e);
                return text;
            }
        }

        public static string GetString<T>(T end, params object[] args) {
            // The key is the type name and the value joined by a dot, e.g. a value UserCancelled
            // of a type named Messages looks up Messages.UserCancelled.
            return GetString(string.Format("{0}.{1}", typeof(T).Name, end.ToString()), args);
        }

        /// <summary>
        /// Parses the text by the same rules as the resources and overwrites or adds each entry in
        /// that language's cached dictionary, loading the resource first if needed.
        /// </summary>
        public static void MergeLocale(SupportedLanguages language, string locale) {

            var currentLocale = getLocale(language);
            foreach (var entry in parseLocale(locale)) {
                // replace if already exists or add new
                currentLocale[entry.Key] = entry.Value;
            }

        }

        private static Dictionary<string, string> getCurrentLocale() {
            return getLocale(Current);
        }

        private static Dictionary<string, string> getLocale(SupportedLanguages language) {
            // Cached dictionaries are returned without locking; the lock and the second check only
            // guard the first parse of each language.
            if (_localesCache.TryGetValue(language, out var value)) {
                return value;
            }
            lock (_localesCache) {
                if (!_localesCache.ContainsKey(language)) {
                    try {
                        _localesCache[language] = parseLocale(getRawLocale(language));
                    } catch (Exception e) {
                        throw new Exception(string.Format("Error parsing locale '{0}'", language), e);
                    }
                }
            }

            return _localesCache[language];
        }

        /// <summary>
        /// One key=value per line, with blank lines and lines starting with // skipped. Splitting
        /// stops at the first '=', so a = b=c gives key a and value b=c; the key is trimmed and
        /// only leading space is removed from the value. A line without '=' or a repeated key
        /// throws, wrapped with the 1-based line number.
        /// </summary>
        private static Dictionary<string ,string> parseLocale(string locale) {
            Dictionary<string, string> localeDict = new Dictionary<string, string>();
            string[] parts = locale.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            for (int i = 0; i < parts.Length; i++) {
                try {
                    var part = parts[i];
                    if (string.IsNullOrWhiteSpace(part) || part.TrimStart().StartsWith("//")) {
                        continue;
                    }
                    var splited = part.Split(new string[] { "=" }, 2, StringSplitOptions.None);
                    localeDict.Add(splited[0].Trim(), splited[1].TrimStart());
                } catch (Exception e) {
                    throw new Exception(string.Format("Error parsing line {0} of locale", i + 1), e);
                }
            }

            return localeDict;
        }

        private static string getRawLocale(SupportedLanguages language) {
            switch (language) {
                case SupportedLanguages.en_US:
                    return Resources.Locale_en_US;
                case SupportedLanguages.pt_BR:
                    return Resources.Locale_pt_BR;
                case SupportedLanguages.es_ES:
                    return Resources.Locale_es_ES;
                case SupportedLanguages.it_IT:
                    return Resources.Locale_it_IT;
                default:
                    throw new NotSupportedException();
            }
        }
        
    }
}
