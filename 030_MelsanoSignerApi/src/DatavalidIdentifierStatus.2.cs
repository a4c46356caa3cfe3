using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Enumerates the call statuses for an identifier
    /// </summary>
    public enum DatavalidIdentifierStatus
    {
        /// <summary>
        /// Status unknown. This value should be updated before being returned to the caller.
        /// </summary>
        [Code("UNK")]
        Unknown,
        /// <summary>
        /// The identifier does not exists and has not been stored.
        /// </summary>
        [Code("ID_NOEXST")]
        IdentifierDoesNotExists,
        /// <summary>
        /// Facial biometrics for the identifier does not exist and have not been stored
        /// </summary>
        [Code("FB_NOEXST")]
        FacialBiometricsDoesNotExists,
        /// <summary>
        /// Facial biometrics for the identifier already exists and have been stored
        /// </summary>
        [Code("FB_EXST")]
        FacialBiometricsExists
    }
}
