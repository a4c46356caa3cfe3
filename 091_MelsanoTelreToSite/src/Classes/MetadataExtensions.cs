/*
 * Converts between NameValueCollection, a dictionary of string lists, and Metadata entities,
 * keeping several values per name. Conversions run through FillFrom overloads, which add to an
 * existing target rather than replacing its contents. Metadata passes through a case-insensitive
 * grouping before it reaches a collection.
 */
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes;

public static class MetadataExtensions
{
    /// <summary>
    /// The new dictionary uses the default case-sensitive comparer, so keys are matched exactly.
    /// </summary>
    public static Dictionary<string, List<string>> ToDictionary(this System.Collections.Specialized.NameValueCollection collection) => new Dictionary<string, List<string>>().FillFrom(collection);

    /// <summary>
    /// Sequence of all items in a NameValueCollection
    /// </summary>
    public static IEnumerable<KeyValuePair<string, string>> GetAllItems(this System.Collections.Specialized.NameValueCollection collection) {
        // The null-forgiving operators only silence nullability warnings; they add no runtime
        // checks.
        foreach (var name in collection.AllKeys!) {
            foreach (var value in collection.GetValues(name)!) {
                yield return new KeyValuePair<string, string>(name!, value);
            }
        }
    }

    public static Dictionary<string, List<string>> FillFrom(this Dictionary<string, List<string>> items, System.Collections.Specialized.NameValueCollection collection) {
        foreach (var key in collection.AllKeys!) {
            // Appends to an existing list, so filling twice from the same collection duplicates
            // the values. The target dictionary's own comparer decides which keys match.
            if (!items.TryGetValue(key!, out var values)) {
                values = items[key!] = [];
            }
            foreach (var value in collection.GetValues(key!)!) {
                values.Add(value);
            }
        }
        return items;
    }

    public static System.Collections.Specialized.NameValueCollection ToNameValueCollection(this Dictionary<string, List<string>> items) => new System.Collections.Specialized.NameValueCollection().FillFrom(items);

    /// <summary>
    /// Keys that differ only in case merge here; for example 'Tag'=[a] and 'tag'=[b] become one key
    /// holding a and b.
    /// </summary>
    public static System.Collections.Specialized.NameValueCollection ToCaseInsensitiveNameValueCollection(this Dictionary<string, List<string>> items) => new System.Collections.Specialized.NameValueCollection(StringComparer.OrdinalIgnoreCase).FillFrom(items);

    public static System.Collections.Specialized.NameValueCollection FillFrom(this System.Collections.Specialized.NameValueCollection collection, Dictionary<string, List<string>> items) {
        foreach (var item in items) {
            foreach (var value in item.Value) {
                // Add appends rather than overwrites, and both key and value are trimmed, so ' a '
                // is stored as 'a'.
                collection.Add(item.Key.Trim(), value.Trim());
            }
        }
        return collection;
    }

    /// <summary>
    /// Each group key keeps the casing of the first name seen, and values keep their input order.
    /// </summary>
    public static Dictionary<string, List<string>> ToCaseInsensitiveDictionary(this IEnumerable<Metadata> metadataItems) => metadataItems
            .GroupBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Select(v => v.Value).ToList());

    public static System.Collections.Specialized.NameValueCollection ToNameValueCollection(this IEnumerable<Metadata> metadataItems) => new System.Collections.Specialized.NameValueCollection().FillFrom(metadataItems);

    /// <summary>
    /// Names are merged case-insensitively before adding, so grouping holds even when the target
    /// collection's own comparer is case-sensitive.
    /// </summary>
    public static System.Collections.Specialized.NameValueCollection FillFrom(this System.Collections.Specialized.NameValueCollection collection, IEnumerable<Metadata> metadataItems) => collection.FillFrom(metadataItems.ToCaseInsensitiveDictionary());
}
