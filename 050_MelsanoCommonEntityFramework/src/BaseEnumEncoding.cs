/*
 * Maps enum members to string codes and back, caching one lookup table per enum type in each
 * direction. A member's code is whatever the subclass reads from its TCodeAttribute, or the member
 * name when the attribute is absent. The code-to-value table ignores case and incoming codes are
 * trimmed, so " ab " and "AB" find the same member. Each table is built lazily the first time its
 * type is used, through ConcurrentDictionary.GetOrAdd.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Melsano.CommonEntityFramework
{
    public abstract class BaseEnumEncoding<TCodeAttribute>
    {
        private ConcurrentDictionary<Type, Dictionary<object, string>> typeCodes = new ConcurrentDictionary<Type, Dictionary<object, string>>();
        private ConcurrentDictionary<Type, Dictionary<string, object>> typeValues = new ConcurrentDictionary<Type, Dictionary<string, object>>();

        public string GetCode<T>(T value)
        {
            // Throws KeyNotFoundException for a value that is not a declared member, such as a
            // combined flags value.
            return getCodes(typeof(T))[value];
        }

        public T GetValue<T>(string code)
        {
            return (T)getValues(typeof(T))[code.Trim()]; // Automatic trim(tolerant)
        }

        protected abstract string GetAttributeCode(TCodeAttribute att);

        private Dictionary<string, object> getValues(Type type)
        {
            return typeValues.GetOrAdd(type, createValuesDictionary);
        }

        private Dictionary<object, string> getCodes(Type type)
        {
            return typeCodes.GetOrAdd(type, createCodesDictionary);
        }

        // Not locked, but idempotent so no problem if called multiple times
        private Dictionary<string, object> createValuesDictionary(Type type)
        {
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (var value in Enum.GetValues(type))
            {
                string name = value.ToString();
                var att = (TCodeAttribute)(type.GetField(name).GetCustomAttributes(typeof(TCodeAttribute), inherit: false).FirstOrDefault());
                string code = att != null ? GetAttributeCode(att) : name;

                // If two members share a code, the member enumerated later replaces the earlier
                // one here.
                dict[code] = value;
            }

            return dict;
        }

        // Not locked, but idempotent so no problem if called multiple times
        private Dictionary<object, string> createCodesDictionary(Type type)
        {
            var dict = new Dictionary<object, string>();

            foreach (var value in Enum.GetValues(type))
            {
                string name = value.ToString();
                var att = (TCodeAttribute)(type.GetField(name).GetCustomAttributes(typeof(TCodeAttribute), inherit: false).FirstOrDefault());
                string code = att != null ? GetAttributeCode(att) : name;

                dict[value] = code;
            }

            return dict;
        }
    }
}
