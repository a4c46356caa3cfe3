/*
 * An IHsmService whose every member, including the SupportsPinProtection getter, throws an
 * InvalidOperationException saying the HSM isn't enabled.
 */
using Melsano.Pki;
using Melsano.Signer.Site.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hsm
{
    public class HsmDisabled : IHsmService
    {
        public bool SupportsPinProtection => throw ex();

        /// <summary>
        /// The methods are not async, so the exception is thrown at the call itself rather than
        /// placed in a returned Task; callers see it before any await.
        /// </summary>
        public Task<AuthenticationParameters> CreateUserAsync(User user, string pin)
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
        /// Creates a new exception on every call, so no instance is shared between throws.
        /// </summary>
        private Exception ex()
        {
            return new InvalidOperationException("The HSM isn't enabled");
        }
    }
}
