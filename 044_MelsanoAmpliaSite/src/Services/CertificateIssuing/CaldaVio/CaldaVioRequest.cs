/*
 * Request bodies for the CaldaVio certificate-status and key-pair calls. They add JSON-named
 * fields to the BaseRequest credentials that fillRequest sets.
 */
using Melsano.Amplia.Api;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
    public class SetCertificateStatusRequest : BaseRequest
    {
        /// <summary>
        /// CompleteIssueAsync sends '1' here to report success.
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("clientSignature")]
        public string ClientSignature { get; set; }
    }

    public class SetKeyPairRequest : BaseRequest
    {
        [JsonProperty("keyPairId")]
        public string KeyPairId { get; set; }
    }
}
