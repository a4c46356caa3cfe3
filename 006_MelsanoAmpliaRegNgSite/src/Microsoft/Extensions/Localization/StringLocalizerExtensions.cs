/*
 * Picks one variant from a localized string whose variants are separated by '|'. Gender maps
 * feminine, neutral and neutral plural to parts 1 to 3 and any other value to part 0. In both
 * Plural and Gender, an index past the last part falls back to part 0.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site;
using Microsoft.Extensions.Localization;

namespace Microsoft.Extensions.Localization
{
    public static class StringLocalizerExtensions
    {
        public static string Plural(this IStringLocalizer localizer, int count, string name)
        {
            string text = localizer[name];
            // Zero and negative counts take the singular: for "file|files", a count of 0 or 1
            // gives "file" and 2 gives "files".
            int index = count > 1 ? 1 : 0;
            string[] textArray = text.Split('|');
            return index < textArray.Length ? textArray[index] : textArray[0];
        }

        public static string Singular(this IStringLocalizer localizer, string name)
        {
            return localizer.Plural(1, name);
        }

        public static string Gender(this IStringLocalizer localizer, string name, GrammaticalGenders gender, params object[] arguments)
        {
            string text = localizer[name, arguments];
            int index = gender switch
            {
                GrammaticalGenders.Feminine => 1,
                GrammaticalGenders.Neutral => 2,
                GrammaticalGenders.NeutralPlural => 3,
                _ => 0,
            };

            var localization = text.Split('|');
            return index < localization.Length ? localization[index] : localization[0];
        }
    }
}
