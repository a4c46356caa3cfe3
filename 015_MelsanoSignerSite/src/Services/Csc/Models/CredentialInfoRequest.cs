/*
 * Body for the credential details call; CscClientService always sets CertificateInfo to true.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class CredentialInfoRequest
    {
        [JsonProperty("credentialID")]
        public string CredentialId { get; set; }

        [JsonProperty("certInfo")]
        public bool CertificateInfo { get; set; }
    }
}
