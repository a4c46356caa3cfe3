using System;
using System.Linq;
using System.Reflection;
using Melsano.DataAnnotations;

namespace Melsano.Spa.Engine
{
    /// <summary>
    /// Converts enum values to and from the short codes of their [Code] attributes (the form stored in the database).
    /// A member without the attribute is coded by its name.
    /// </summary>
    public static class EnumEncoding
    {
        public static string GetCode<T>(T value)
        {
            var name = value.ToString();
            var member = value.GetType().GetField(name);
            return member?.GetCustomAttribute<CodeAttribute>()?.Code ?? name;
        }

        public static T GetValue<T>(string code)
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var fieldCode = field.GetCustomAttribute<CodeAttribute>()?.Code ?? field.Name;
                if (fieldCode == code)
                {
                    return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException($"Unknown code '{code}' for {typeof(T).Name}", nameof(code));
        }
    }
}
