/*
 * Reflection-based member copy and a null-aware equality test.
 */
using System;
using System.Reflection;

namespace Melsano.Signer.Api
{
    public static class RuntimeUtils
    {
        /// <summary>
        /// Copies every public property and field as declared on T, not on the runtime type, so
        /// subclass members are skipped when T is a base type; reference values end up shared, not
        /// cloned.
        /// </summary>
        public static void CopyAll<T>(T source, T target)
        {
            Type type = typeof(T);

            foreach (var property in type.GetProperties())
            {
                type.GetProperty(property.Name)!.SetValue(target, property.GetValue(source, null), null);
            }

            foreach (var field in type.GetFields())
            {
                type.GetField(field.Name)!.SetValue(target, field.GetValue(source));
            }
        }

        /// <summary>
        /// Both null gives true, exactly one null gives false, otherwise Equals decides: (5, null)
        /// is false and (5, 5) is true.
        /// </summary>
        public static bool AreEqualsNullable<T>(Nullable<T> a, Nullable<T> b) where T : struct
        {
            if (a.HasValue != b.HasValue)
                return false;

            if (!a.HasValue)
                return true;

            return a.Value.Equals(b.Value);
        }
    }
}
