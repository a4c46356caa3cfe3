namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Emptiness check the site's services call on arrays and lists.
/// </summary>
public static class CollectionExtensions
{
    public static bool IsNullOrEmpty<T>(this ICollection<T>? collection) => collection == null || collection.Count == 0;
}
