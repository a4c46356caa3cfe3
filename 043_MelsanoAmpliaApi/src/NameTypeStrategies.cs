using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api
{
    /// <summary>
    /// The strategy at zero, PrintableStringsOnly, is the default when nothing is set.
    /// </summary>
    public enum NameTypeStrategies
    {
        PrintableStringsOnly = 0,
        Utf8StringsWhenNecessary = 1,
        Utf8StringsWhenPossible = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        OnlyBirthName = 3,
        UnlessNonNull = 4,
    }
}
