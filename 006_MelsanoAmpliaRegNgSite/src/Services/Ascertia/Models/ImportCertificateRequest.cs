/*
 * Certificate-import body for a named key; Newtonsoft writes each byte array as a base64 string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class ImportCertificateRequest: UserAndClientIdRequest
    {
        [JsonProperty("key_alias")]
        public string KeyAlias { get; set; }

        [JsonProperty("certificate")]
        public byte[] Certificate { get; set; }

        /// <summary>
        /// Left out of the JSON when null, as p7b is too, so the server sees only the parts that
        /// were supplied.
        /// </summary>
        [JsonProperty("certificate_chain", NullValueHandling = NullValueHandling.Ignore)]
        public List<byte[]>  CertificateChain { get; set; }

        [JsonProperty("p7b", NullValueHandling = NullValueHandling.Ignore)]
        public byte[] CertificateP7B { get; set; }
    }
}
