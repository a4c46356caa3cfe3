using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
	/// Defines the status of identifier.
    /// </summary>
    public enum DatavalidIdentifierStatus
    {
        /// <summary>
		/// Unknown status.
        /// </summary>
        [Code("UNK")]
        Unknown = 0,

        /// <summary>
		/// The identifier does not exist.
        /// </summary>
        [Code("ID_NOEXST")]
        IdentifierDoesNotExists = 1,

        /// <summary>
		/// The facial biometrics of the given identifier does not exist.
        /// </summary>
        [Code("FB_NOEXST")]
        FacialBiometricsDoesNotExists = 2,

        /// <summary>
		/// The facial biometrics of the given identifier exists.
        /// </summary>
        [Code("FB_EXST")]
        FacialBiometricsExists = 3,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("BNA")]
        BiometryNotAvailable,
        Checked,
        NotFound,
        [Melsano.DataAnnotations.Code("SAV")]
        SubmissionAvailable,
        Unset
    }
}
