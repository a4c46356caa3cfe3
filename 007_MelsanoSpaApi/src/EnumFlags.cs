/*
 * Packs sets of enum values into an int bit mask and unpacks them, giving each member the bit 1 <<
 * its numeric value. The value-to-bit map for each enum type is built on first use and cached in a
 * static ConcurrentDictionary shared by all callers. ToList, ToFlags and ToFlag all read through
 * that cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Spa.Api
{
    public static class EnumFlags
    {
        public const int NONE = 0;
        /// <summary>
        /// One map per enum type; each inner Dictionary is filled completely before GetOrAdd stores
        /// it and is only read afterwards.
        /// </summary>
        private static ConcurrentDictionary<Type, Dictionary<object, int>> enumsFlags = new ConcurrentDictionary<Type, Dictionary<object, int>>();

        /// <summary>
        /// Lists every member of T whose bit is set in flags, in the order Enum.GetValues returns
        /// them, an aliased value once.
        /// </summary>
        public static IEnumerable<T> ToList<T>(this int flags)
        {
            var output = new List<T>();
            // T must be an enum type; otherwise Enum.GetValues throws ArgumentException.
            var enums = Enum.GetValues(typeof(T));

            // Example: flags 5 (binary 101) on an enum with values 0, 1 and 2 gives bits 1, 2 and
            // 4, so the members at 0 and 2 are returned.
            foreach (T item in enums.Cast<T>().Distinct())
            {
                if (flags.HasFlag(item.ToFlag<T>()))
                {
                    output.Add(item);
                }
            }

            return output;
        }

        public static int ToFlags<T>(this IEnumerable<T> enumValues)
        {
            var output = NONE;

            if (enumValues != null)
            {
                foreach (T item in enumValues)
                {
                    // OR makes duplicate members harmless; a null sequence returns NONE (0).
                    output |= item.ToFlag();
                }
            }

            return output;
        }

        public static int ToFlag<T>(this T enumValue)
        {
            // Lookup uses boxed equality against values from Enum.GetValues(typeof(T)), and a
            // value with no entry contributes NONE.
            return getFlagsDictionary(typeof(T)).TryGetValue(enumValue, out int flagValue) ? flagValue : NONE;
        }

        public static bool HasFlag(this int flags, int flag)
        {
            // True if any bit of flag is set, so a multi-bit flag matches on partial overlap, and
            // flag 0 never matches.
            return (flags & flag) != NONE;
        }

        public static string JoinAsString<T>(this IEnumerable<T> roles)
        {
            if (roles == null || !roles.Any())
            {
                // Null or empty gives the placeholder "--"; otherwise items are joined with a
                // comma and no space.
                return "--";
            }
            else
            {
                return string.Join(",", roles);
            }
        }

        private static Dictionary<object, int> getFlagsDictionary(Type type)
        {
            // GetOrAdd may run the factory more than once under contention, but only one map is
            // kept per type.
            return enumsFlags.GetOrAdd(type, createEnumFlagsDictionary);
        }

        private static Dictionary<object, int> createEnumFlagsDictionary(Type type)
        {
            var output = new Dictionary<object, int>();

            foreach (var value in Enum.GetValues(type))
            {
                // A member with value 3 gets bit 8. The shift count is taken modulo 32, so value
                // 32 maps back to bit 1 and value 31 gives int.MinValue. The (int) unbox only
                // succeeds for enums whose underlying type is int.
                output[value] = 1 << (int)value;
            }

            return output;
        }
    }
}
