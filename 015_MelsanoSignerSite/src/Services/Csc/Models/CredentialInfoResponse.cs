/*
 * Reply to the credential details call: a description, key data, certificate data, auth mode, SCAL
 * value and multisign count, each bound to the service's JSON names. The nested key and
 * certificate parts are plain holder classes, and dates and serial number stay as strings, so any
 * parsing is left to callers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class CredentialInfoResponse
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("key")]
        public CredentialInfoKeyModel Key { get; set; }

        [JsonProperty("cert")]
        public CredentialInfoCertificateModel Certificate { get; set; }

        [JsonProperty("authMode")]
        public string AuthMode { get; set; }

        [JsonProperty("SCAL")]
        public string Scal { get; set; }

        /// <summary>
        /// Read as an integer; a missing field leaves it at 0.
        /// </summary>
        [JsonProperty("multisign")]
        public int Multisign { get; set; }
    }

    public class CredentialInfoKeyModel
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("algo")]
        public List<string> Algorithms { get; set; }

        /// <summary>
        /// Read as an integer; a missing field leaves it at 0.
        /// </summary>
        [JsonProperty("len")]
        public int Length { get; set; }
    }

    public class CredentialInfoCertificateModel
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Kept as raw strings exactly as received; nothing here decodes them.
        /// </summary>
        [JsonProperty("certificates")]
        public List<string> Certificates { get; set; }

        [JsonProperty("issuerDN")]
        public string IssuerDn { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("subjectDN")]
        public string SubjectDn { get; set; }

        [JsonProperty("validFrom")]
        public string ValidFrom { get; set; }

        [JsonProperty("validTo")]
        public string ValidTo { get; set; }
    }
}
