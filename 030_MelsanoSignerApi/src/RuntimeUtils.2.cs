/*
 * Reflection helpers: CopyAll copies every public property and field value from one object to
 * another of the same type, and AreEqualsNullable compares two nullable structs.
 */
using System.Reflection;

namespace Melsano.Signer.Api
{
    public static class RuntimeUtils
    {

        public static void CopyAll<T>(T source, T target)
        {

            var type = typeof(T);

            foreach (var sourceProperty in type.GetProperties())
            {
                // Members come from typeof(T), not the runtime type, so subclass-only members are
                // skipped; values are assigned as they are, so reference-type members end up
                // shared.
                var targetProperty = type.GetProperty(sourceProperty.Name);
                targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);

            }

            foreach (var sourceField in type.GetFields())
            {
                var targetField = type.GetField(sourceField.Name);
                targetField.SetValue(target, sourceField.GetValue(source));

            }

        }

        public static bool AreEqualsNullable<T>(T? a, T? b) where T : struct
        {
            // Two nulls are equal and one null is not; e.g. (null, null) gives true, (null, 3)
            // gives false.
            if (a.HasValue != b.HasValue)
                return false;

            if (!a.HasValue)
                return true;

            return a.Value.Equals(b.Value);
        }

    }

}
