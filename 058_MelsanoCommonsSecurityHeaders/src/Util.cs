/*
 * Gives the EnumMemberAttribute value set on an enum member, or the member's own name when that
 * attribute is absent.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Melsano.Commons.SecurityHeaders
{
    internal static class Util
    { 
        internal static string GetEnumMemberValue<T>(T value) where T : Enum
        {
            return value.GetType()
                .GetMember(value.ToString())[0]
                .GetCustomAttribute<EnumMemberAttribute>(false)?.Value
                    ?? value.ToString();
        }
    }
}
