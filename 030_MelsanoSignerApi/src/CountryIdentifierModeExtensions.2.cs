/*
 * Classifies CountryIdentifierModes values by uniqueness and nullability and maps a mode to its
 * nullable counterpart; NullableUnique counts as both unique and nullable.
 */
namespace Melsano.Signer.Api
{

    public static class CountryIdentifierModeExtensions
    {

        public static bool IsUnique(this CountryIdentifierModes mode)
        {
            return mode == CountryIdentifierModes.Unique || mode == CountryIdentifierModes.NullableUnique;
        }

        public static bool IsNullable(this CountryIdentifierModes mode)
        {
            return mode == CountryIdentifierModes.Nullable || mode == CountryIdentifierModes.NullableUnique;
        }

        public static CountryIdentifierModes ToNullable(this CountryIdentifierModes mode)
        {
            // Unique becomes NullableUnique and NonUnique becomes Nullable; any other value comes
            // back unchanged, so a second call changes nothing.
            switch (mode)
            {

                case CountryIdentifierModes.Unique:
                    return CountryIdentifierModes.NullableUnique;
                case CountryIdentifierModes.NonUnique:
                    return CountryIdentifierModes.Nullable;
                default:
                    return mode;
            }

        }

    }
}
