/*
 * Serves as the HSM service when no HSM is configured: every member, including the
 * SupportsPinProtection getter, throws InvalidOperationException.
 */
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hsm;

/// <summary>
/// An IHsmService implementation which always throws exceptions (because no service is actually enabled)
/// </summary>
public class HsmDisabled : IHsmService
{
    public bool SupportsPinProtection => throw ex();

    /// <summary>
    /// These methods are not async, so the exception is thrown at the call itself rather than
    /// stored in a returned Task.
    /// </summary>
    public Task<AuthenticationParameters> CreateUserAsync(Entities.User user, string pin)
    {
        throw ex();
    }

    public Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams)
    {
        throw ex();
    }

    public Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize)
    {
        throw ex();
    }

    public Task<List<PKCertificateWithKeyParameters>> GetCertificatesAsync(AuthenticationParameters authParams)
    {
        throw ex();
    }

    public Task<byte[]> SignHashAsync(AuthenticationParameters authParams, KeyParameters keyParams, byte[] hash, DigestAlgorithm hashAlgorithm)
    {
        throw ex();
    }

    /// <summary>
    /// Builds a new exception for each throw.
    /// </summary>
    Exception ex()
    {
        return new InvalidOperationException("The HSM isn't enabled");
    }
}
