namespace Melsano.Signer.Api
{
    /// <summary>
    /// Determines how document unique identifiers must be fulfilled.
    /// </summary>
    public enum CountryIdentifierModes
    {
        /// <summary>
        /// Blank identifiers accepted only if the company is configured to generate identifiers automatically.
        /// Otherwise all values are required. Unique constraint.
        /// </summary>
        Unique = 0,
        /// <summary>
        /// Nullable type with non-unique constraint.
        /// </summary>
        NonUnique = 1,
        /// <summary>
        /// Nullable type with full constraint.
        /// </summary>
        Nullable = 2,
        /// <summary>
        /// Nullable type with unique constraint.
        /// </summary>
        NullableUnique = 3,
        /// <summary>
        /// No identifier is asked for.
        /// </summary>
        NoIdentifier = 4
    }
}
