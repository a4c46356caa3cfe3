/*
 * Merges a NameValueCollection into a dictionary of value lists. It appends to existing lists, so
 * repeated keys and repeated calls accumulate every value.
 */
using System.Collections.Specialized;

namespace System.Collections.Generic;

public static class AppDictionaryExtensions
{
    public static Dictionary<string, List<string>> FillFrom(this Dictionary<string, List<string>> items, NameValueCollection collection)
    {
        foreach (var key in collection.AllKeys)
        {
            // The key can be null in a NameValueCollection; such entries are skipped.
            if (key == null)
                continue;

            // An existing list is reused, so new values follow those already stored, and
            // duplicates are kept.
            if (!items.TryGetValue(key!, out var values))
            {
                values = new List<string>();
                items[key!] = values;
            }

            foreach (var value in collection.GetValues(key)!)
                values.Add(value);
        }

        return items;
    }
}
