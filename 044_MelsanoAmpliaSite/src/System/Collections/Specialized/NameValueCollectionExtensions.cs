/*
 * Converts a NameValueCollection into a new dictionary of value lists, and adds several values
 * under one name, each Add keeping earlier values for that name.
 */
using System.Collections.Generic;

namespace System.Collections.Specialized;

public static class AppNameValueCollectionExtensions
{
    public static Dictionary<string, List<string>> ToDictionary(this NameValueCollection collection)
    {
        return new Dictionary<string, List<string>>().FillFrom(collection);
    }
}

public static class NameValueCollectionExtensions
{
    public static void AddRange(this NameValueCollection collection, string name, IEnumerable<string> values)
    {
        foreach (var value in values)
            collection.Add(name, value);
    }
}
