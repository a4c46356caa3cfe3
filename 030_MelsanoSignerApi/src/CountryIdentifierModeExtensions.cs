/*
 * Extension methods that read and adjust the uniqueness and nullability carried by a
 * CountryIdentifierModes value.
 */
namespace Melsano.Signer.Api
{
    public static class CountryIdentifierModeExtensions
    {
        /// <summary>
        /// NullableUnique satisfies both IsUnique and IsNullable.
        /// </summary>
        public static bool IsUnique(this CountryIdentifierModes mode) => mode == CountryIdentifierModes.Unique || mode == CountryIdentifierModes.NullableUnique;
        public static bool IsNullable(this CountryIdentifierModes mode) => mode == CountryIdentifierModes.Nullable || mode == CountryIdentifierModes.NullableUnique;
        /// <summary>
        /// Keeps uniqueness and adds nullability: Unique becomes NullableUnique, NonUnique becomes
        /// Nullable, and any other value comes back unchanged, so applying it twice gives the same
        /// result as applying it once.
        /// </summary>
        public static CountryIdentifierModes ToNullable(this CountryIdentifierModes mode)
        {
            return mode switch
            {
                CountryIdentifierModes.Unique => CountryIdentifierModes.NullableUnique,
                CountryIdentifierModes.NonUnique => CountryIdentifierModes.Nullable,
                _ => mode,
            };
        }
    }
}
