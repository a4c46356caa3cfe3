using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Melsano.Signer.Api {
    /// <summary>
    /// Enum with the instance signature certificate warning levels.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InstanceSignatureCertificateWarningLevels {
        /// <summary>
        /// Used when there is no warning.
        /// </summary>
        None,
        /// <summary>
        /// Used when there is an informational warning.
        /// </summary>
        Info,
        /// <summary>
        /// Used when there is a warning that requires attention.
        /// </summary>
        Warning,
        /// <summary>
        /// Used when there is a critical warning and signing is blocked.
        /// </summary>
        Critical,
        /// <summary>
        /// Used when the certificate is expired.
        /// </summary>
        Expired,
        // Members the site uses that this version lacked (appended).
        Danger
    }
}
