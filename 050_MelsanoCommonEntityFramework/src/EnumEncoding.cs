/*
 * Static entry point to enum code mapping, using CodeAttribute.Code as a member's code. One shared
 * instance holds the per-type caches for the whole process.
 */
using Melsano.DataAnnotations;

namespace Melsano.CommonEntityFramework
{
    public static class EnumEncoding
    {
        class Internal : BaseEnumEncoding<CodeAttribute>
        {
            protected override string GetAttributeCode(CodeAttribute att)
            {
                return att.Code;
            }
        }

        static Internal Instance = new Internal();

        public static string GetCode<T>(T value)
        {
            return Instance.GetCode(value);
        }

        public static T GetValue<T>(string code)
        {
            return Instance.GetValue<T>(code);
        }
    }
}
