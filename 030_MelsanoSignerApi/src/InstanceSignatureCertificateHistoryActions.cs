using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Melsano.Signer.Api {
    /// <summary>
    /// Enum with the instance signature certificate actions.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InstanceSignatureCertificateHistoryActions {
        /// <summary>
        /// Used when the action is Uploaded.
        /// </summary>
        Uploaded,
        /// <summary>
        /// Used when the action is Reactivated.
        /// </summary>
        Reactivated
    }
}
