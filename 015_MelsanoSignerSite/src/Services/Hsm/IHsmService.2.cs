using Melsano.Pki;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.Hsm;

public interface IHsmService
{
    bool SupportsPinProtection { get; }
    Task<AuthenticationParameters> CreateUserAsync(User user, string pin);
    Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize);
    Task<List<PKCertificateWithKeyParameters>> GetCertificatesAsync(AuthenticationParameters authParams);
    Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams);
    /// <summary>
    /// Melsano.Pki.DigestAlgorithm is a different type from the DigestAlgorithms used by
    /// IAmpliaService, so values do not convert between them.
    /// </summary>
    Task<byte[]> SignHashAsync(AuthenticationParameters authParams, KeyParameters keyParams, byte[] hash, Melsano.Pki.DigestAlgorithm hashAlgorithm);
}
