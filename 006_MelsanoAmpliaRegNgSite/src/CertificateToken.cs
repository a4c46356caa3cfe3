using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site
{
    /// <summary>
    /// Structure used on certificate tokens
    /// </summary>
    public class CertificateToken
    {
        /// <summary>
        /// RA Id
        /// </summary>
        [JsonProperty("ra")]
        public Guid RegistrationAgentId { get; set; }

        /// <summary>
        /// Token expiration moment
        /// </summary>
        [JsonProperty("e")]
        public DateTimeOffset ExpiresOn { get; set; }

        /// <summary>
        /// Short JSON names keep the token compact. Changing them breaks tokens already issued.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static CertificateToken Deserialize(string s)
        {
            // The JSON literal null gives null, and malformed text throws.
            return JsonConvert.DeserializeObject<CertificateToken>(s);
        }
    }
}
