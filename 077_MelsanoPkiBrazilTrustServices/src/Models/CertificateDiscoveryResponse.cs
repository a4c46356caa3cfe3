/*
 * Describes the JSON reply of a certificate discovery call, which holds a status string and a list
 * of certificates, each paired with the alias that names it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class CertificateDiscoveryResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("certificates")]
        public List<CertificateModel> Certificates { get; set; }
    }

    internal class CertificateModel
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Declared as a string, so Newtonsoft passes the JSON text through as it is rather than
        /// decoding it into bytes.
        /// </summary>
        [JsonProperty("certificate")]
        public string Certificate { get; set; }
    }
}
