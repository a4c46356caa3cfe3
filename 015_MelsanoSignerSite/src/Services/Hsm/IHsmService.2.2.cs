/*
 * Contract for HSM operations: creating a PIN-protected user returns the authentication parameters
 * that every later call takes, which then generate RSA key pairs, list certificates, build CSRs
 * and sign hashes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Pki;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.Hsm
{
    public interface IHsmService
    {
        bool SupportsPinProtection { get; }
        Task<AuthenticationParameters> CreateUserAsync(User user, string pin);
        Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize);
        Task<List<PKCertificateWithKeyParameters>> GetCertificatesAsync(AuthenticationParameters authParams);
        Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams);
        Task<byte[]> SignHashAsync(AuthenticationParameters authParams, KeyParameters keyParams, byte[] hash, Melsano.Pki.DigestAlgorithm hashAlgorithm);
    }
}
