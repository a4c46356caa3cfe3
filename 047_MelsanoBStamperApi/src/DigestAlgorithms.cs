using Melsano.DataAnnotations;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Maps to the DigestAlgorithms entity in the DBC, these values are immutable in both places.
    /// </summary>
    public enum DigestAlgorithms
    {
        /// <summary>
        /// The Code strings and numeric values are both persisted; do not change either.
        /// </summary>
        [Code("SHA2")]
        SHA2_512 = 0,
        [Code("SHA3")]
        SHA3_512 = 1
    }
}
