/*
 * Contract for creating HSM users, generating RSA keys and CSRs, listing certificates and signing
 * hashes. The AuthenticationParameters returned by CreateUserAsync are passed to every other call,
 * and KeyParameters identifies one key by its KeyId.
 */
using Melsano.Pki;
using Melsano.Signer.Site.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hsm
{
    public interface IHsmService
    {
        /// <summary>
        /// When false, the master implementation's CreateUserAsync rejects any non-null pin.
        /// </summary>
        bool SupportsPinProtection { get; }

        Task<AuthenticationParameters> CreateUserAsync(User user, string pin);

        Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize);

        Task<byte[]> SignHashAsync(AuthenticationParameters authParams, KeyParameters keyParams, byte[] hash, DigestAlgorithm hashAlgorithm);

        Task<List<PKCertificateWithKeyParameters>> GetCertificatesAsync(AuthenticationParameters authParams);

        Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams);
    }

    public class KeyParameters
    {
        public string KeyId { get; set; }
    }

    public class AuthenticationParameters
    {
        public string UserId { get; set; }
        public string Pin { get; set; }
    }

    public class KeyPairResult
    {
        public Csr Csr { get; set;}
        public KeyParameters KeyParameters { get; set; }
    }

    /// <summary>
    /// Pairs a certificate with the KeyId of its private key, so the pair can be handed to
    /// SignHashAsync.
    /// </summary>
    public class PKCertificateWithKeyParameters
    {
        public PKCertificate Certificate { get; set; }
        public KeyParameters KeyParameters { get; set; }
    }
}
