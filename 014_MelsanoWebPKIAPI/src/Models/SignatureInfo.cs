/*
 * Holds signature details: signer certificate, optional signing time, message digest and file,
 * where the digest model holds the value bytes with the algorithm as both OID and name.
 */
using Melsano.Pki;
using System;

namespace Melsano.WebPKI.API.Models {
    public class SignatureInfo {
        public CertificateModel SignerCertificate { get; set; }
        public DateTimeOffset? SigningTime { get; set; }
        public DigestModel MessageDigest { get; set; }
        public FileModel File { get; set; }
    }

    public class DigestModel {
        public byte[] DigestValue { get; set; }
        public string DigestAlgorithmOid { get; set; }
        public string DigestAlgorithmName { get; set; }
    }
}
