/*
 * Expands templates such as "{Name}" or "{Name:N2}" by reading properties from a source object and
 * then calling String.Format. The regex callback rewrites each reference into a numbered
 * placeholder. It appends the matching value to a list in the same order, so the index
 * values.Count - 1 pairs each placeholder with its value. eval reads a public property by
 * reflection and falls back to the reference text when it can't.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Melsano.Psc.Site.Classes
{
    /// <summary>
    /// Nested string formatting.
    /// </summary>
    public static class JamesFormatter
    {
        /// <summary>
        /// Expand a format string.
        /// </summary>
        /// <param name="format">String with optional nested templates.</param>
        /// <param name="provider">Usually null.</param>
        /// <param name="source">Typically just pass in `this`.</param>
        /// <returns></returns>
        public static string FormatWith(this string format, IFormatProvider provider, object source)
        {
            var values = new List<object>();
            // Braces are captured one by one so the callback can count them. A property reference
            // may contain word characters, dots and square brackets, and an optional ":format"
            // part is kept as written.
            string expanded_format = Regex.Replace(format, "(?<start>\\{)+(?<property>[\\w\\.\\[\\]]+)(?<format>:[^}]+)?(?<end>\\})+",
                m =>
                {
                    Group start = m.Groups["start"];
                    Group property = m.Groups["property"];
                    Group format = m.Groups["format"];
                    Group end = m.Groups["end"];

                    // The reference "0" stands for the whole source object rather than one of its
                    // properties.
                    values.Add((property.Value == "0") ? source: eval(source, property.Value));

                    int openings = start.Captures.Count;
                    int closings = end.Captures.Count;

                    // An even number of opening braces marks an escaped reference and is left as
                    // is. For example, "{{Name}}" stays and String.Format later prints "{Name}",
                    // while "{Name}" becomes "{0}". A value is still added for escaped matches, so
                    // later indexes stay in step with the list.
                    return openings > closings || openings % 2 == 0
                      ? m.Value
                      : new string('{', openings) + (values.Count - 1) + format.Value + new string('}', closings);
                },
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            return String.Format(provider, expanded_format, values.ToArray());
        }

        // Get the property.
        private static object eval(object source, string expression)
        {
            System.Reflection.PropertyInfo prop;
            try {
                // For a name that is not a public property, GetProperty returns null. GetValue
                // then throws, and the catch returns the reference text itself.
                prop = source.GetType().GetProperty(expression);
                return prop.GetValue(source);
            } catch {
                return expression;
            }
        }
    }
}
