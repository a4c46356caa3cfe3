/*
 * Reads the DescriptionAttribute text of an enum member, falling back to the member's ToString
 * name, and applies that across a sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Melsano.Spa.Api
{
    public static class EnumExtensions
    {
        public static string GetDescription<T>(this T enumerationValue)
        {
            // A null reference-type argument throws NullReferenceException here, before the enum
            // check runs.
            var type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("enumerationValue must be of Enum type", nameof(enumerationValue));
            }

            // A combined flags value or an undefined number gives a ToString result that matches
            // no member, so memberInfo is empty and that string itself is returned.
            var memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo.Length > 0)
            {
                var attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            return enumerationValue.ToString();
        }

        public static IEnumerable<string> ToDescriptions<T>(this IEnumerable<T> roles)
        {
            // Lazy: each description is computed as the result is enumerated, so a non-enum
            // element throws only at that point.
            return roles.Select(r => r.GetDescription());
        }

    }
}
