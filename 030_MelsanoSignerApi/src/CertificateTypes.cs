using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
	/// Specifies the certificate types.
    /// </summary>
    public enum CertificateTypes
    {
        /// <summary>
		/// ICP-Brasil A1 certificate (soft certificate).
        /// </summary>
        [Code("A1")]
        A1 = 1,

        /// <summary>
		/// ICP-Brasil A2 certificate (smart card).
        /// </summary>
        [Code("A2")]
        A2 = 2,

        /// <summary>
		/// ICP-Brasil A3 certificate (smart card).
        /// </summary>
        [Code("A3")]
        A3 = 3,

        /// <summary>
		/// ICP-Brasil A4 certificate (smart card).
        /// </summary>
        [Code("A4")]
        A4 = 4,

        /// <summary>
		/// ICP-Brasil S1 certificate (timestamp).
        /// </summary>
        [Code("S1")]
        S1 = 5,

        /// <summary>
		/// ICP-Brasil S2 certificate (timestamp).
        /// </summary>
        [Code("S2")]
        S2 = 6,

        /// <summary>
		/// ICP-Brasil S3 certificate (timestamp).
        /// </summary>
        [Code("S3")]
        S3 = 7,

        /// <summary>
		/// ICP-Brasil S4 certificate (timestamp).
        /// </summary>
        [Code("S4")]
        S4 = 8,

        /// <summary>
		/// ICP-Brasil T3 certificate (file signature).
        /// </summary>
        [Code("T3")]
        T3 = 9,

        /// <summary>
		/// ICP-Brasil T4 certificate (file signature).
        /// </summary>
        [Code("T4")]
        T4 = 10
    }
}
