/*
 * Models the input for stamping a signature: the signature's own HashModel, serialized as
 * "sigHash", plus the CRLs, OCSP responses and certificates tied to it. Each of those carries its
 * own HashModel and issuer. SignatureStampInfo extends the input with a Timestamp and a TxHash.
 * SignatureStampModel repeats the same four properties and JSON name separately, so a change here
 * needs a matching change there.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Transactions
{
    public class SignatureStampInput
    {
        [JsonProperty(PropertyName = "sigHash")]
        public HashModel? SignatureHash { get; set; }
        public IEnumerable<CrlModel>? Crls { get; set; }
        public IEnumerable<OcspModel>? Ocsps { get; set; }
        public IEnumerable<CertificateModel>? Certificates { get; set; }
    }

    public class CrlModel
    {
        public HashModel? Hash { get; set; }
        public string? Issuer { get; set; }
        public DateTimeOffset ThisUpdate { get; set; }
        public DateTimeOffset NextUpdate { get; set; }

        /// <summary>
        /// Serialized under the JSON name "distPoint" instead of the property name.
        /// </summary>
        [JsonProperty(PropertyName = "distPoint")]
        public string? DistributionPoint { get; set; }
    }

    public class CertificateModel
    {
        public HashModel? Hash { get; set; }
        public string? Issuer { get; set; }
        public string? Subject { get; set; }
        public string? Cpf { get; set; }
        public string? Email { get; set; }
    }

    public class OcspModel
    {
        public HashModel? Hash { get; set; }
        public string? Issuer { get; set; }
        public DateTimeOffset ProducedAt { get; set; }
    }

    public class SignatureStampInfo : SignatureStampInput
    {
        public DateTimeOffset Timestamp { get; set; }
        public string? TxHash { get; set; }
    }
}
