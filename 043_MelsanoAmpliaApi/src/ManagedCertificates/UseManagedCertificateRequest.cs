using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Each entry is signed separately.
    /// </summary>
    public class UseManagedCertificateRequest
    {
        /// <summary>
        /// A Hasher that only sees the INTERNAL document. Content-Type is byte-range.
        /// </summary>
        [Required]
        public List<DigestAlgorithmAndValueModel> Hashes { get; set; }
    }

    /// <summary>
    /// SignedHashes keeps the same order as Hashes in the request.
    /// </summary>
    public class UseManagedCertificateResponse
    {
        /// <summary>
        /// List with Base64 signed values, ready to be encoded into signature files.
        /// EncryptedHash is the PKCS#1 descriptor, so it may expect a PKCS#1 mode with no padding
        /// applied.
        /// </summary>
        public List<byte[]> SignedHashes { get; set; }
    }
}
