using FendaVan.Servicos.Api.NotaryServices;
using System;

namespace FendaVan.Servicos.Api.LegacySignature
{
    /// <summary>
    /// Response to a <see cref="LegacyStartSignatureRequest"/>
    /// </summary>
    public class LegacyStartSignatureResponse
    {
        /// <summary>
        /// The ID of the signature
        /// </summary>
        public Guid SignatureId { get; set; }


        /// <summary>
        /// Data to be signed by a .NET Framework WebPKI SDK
        /// </summary>
        public byte[] ToSignData { get; set; }


        /// <summary>
        /// The hash value to be signed with a .NET Framework WebPki SDK
        /// </summary>
        public byte[] ToSignHash { get; set; }


        /// <summary>
        /// Digest algorithm to be used with the hash to be signed
        /// </summary>
        public string DigestAlgorithm { get; set; }
        /// <summary>
        /// Same algorithm as DigestAlgorithm, given by its OID for SDKs that need the numeric form.
        /// </summary>
        public string DigestAlgorithmOid { get; set; }
    }
}
