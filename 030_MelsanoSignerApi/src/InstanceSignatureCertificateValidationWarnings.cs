using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Melsano.Signer.Api {
    /// <summary>
    /// Enum with the instance signature certificate validation warning types.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InstanceSignatureCertificateValidationWarnings {
        /// <summary>
        /// Used when the certificate is about to expire.
        /// </summary>
        ExpiresSoon,
        /// <summary>
        /// Used when the certificate file contains multiple key entries.
        /// </summary>
        MultipleKeyEntries
    }
}
