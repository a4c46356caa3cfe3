/*
 * Implements an RSA key store on the Windows CAPI providers. Each operation builds CspParameters
 * from the store configuration and the key's parameters through getCspParameters, then opens an
 * RSACryptoServiceProvider on the named key container. Keys are created in the signature key slot,
 * and public key export and signing reopen that existing key. The store PIN is converted once, at
 * construction, and reused; a key's own PIN takes its place unless OverrideKeyPins is set.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Versioning;

using Microsoft.Extensions.Logging;

using Melsano.Pki;

namespace Melsano.Amplia.Site.KeyStores
{
    [SupportedOSPlatform("windows")]
    public class CapiKeyStoreCsp : BaseKeyStoreCsp<CapiKeyParameters>
    {
        readonly CapiKeyStoreConfig config;
        /// <summary>
        /// Null when the configuration has no PIN. It is the fallback key password in
        /// getCspParameters.
        /// </summary>
        SecureString? storePin;

        public CapiKeyStoreCsp(CapiKeyStoreConfig config)
            : base(config.Name)
        {
            this.config = config;

            if (!string.IsNullOrEmpty(config.Pin))
                storePin = getSecureString(config.Pin);
        }

        /// <summary>
        /// Constructing the provider with a size and a container name generates the key pair in
        /// that container. Only the parameters that locate the key are returned. With
        /// RememberKeyPins set, the store PIN is saved into those parameters.
        /// </summary>
        protected override Task<CapiKeyParameters> CreateRSAKeyAsync(string name, int size)
        {
            var keyParams = new CapiKeyParameters()
            {
                KeyContainerName = name,
                KeyNumber = (int)KeyNumber.Signature,
                Pin = config.RememberKeyPins ? config.Pin : null
            };

            var cspParams = getCspParameters(keyParams, config.ExportableKeys ? CspProviderFlags.NoFlags : CspProviderFlags.UseNonExportableKey);
            var csp = new RSACryptoServiceProvider(size, cspParams);
            return Task.FromResult(keyParams);
        }

        protected override Task<PublicKey> GetPublicKeyAsync(CapiKeyParameters keyParams)
        {
            // UseExistingKey makes the provider open the container's existing key rather than
            // generate a new one.
            var cspParams = getCspParameters(keyParams, CspProviderFlags.UseExistingKey);
            var csp = new RSACryptoServiceProvider(cspParams);
 
            var rsaParams = csp.ExportParameters(false);

            return Task.FromResult((PublicKey)new RSAPublicKey(rsaParams));
        }

        protected override Task<byte[]> SignHashAsync(CapiKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken)
        {
            var cspParams = getCspParameters(keyParams, CspProviderFlags.UseExistingKey);
            var csp = new RSACryptoServiceProvider(cspParams);
            // Always uses PKCS#1 v1.5 padding. The hash must already be computed with
            // hashAlgorithm.
            var signedHash = csp.SignHash(hash, hashAlgorithm, RSASignaturePadding.Pkcs1);
            return Task.FromResult(signedHash);
        }

        private CspParameters getCspParameters(CapiKeyParameters keyParameters, CspProviderFlags flags = CspProviderFlags.NoFlags)
        {
            // NoPrompt is always added, so the provider cannot show PIN dialogs. KeyPassword
            // example: with OverrideKeyPins false and a key Pin of "a", "a" is used. With a null
            // key Pin, storePin is used, which may itself be null.
            var cspParams = new CspParameters()
            {
                ProviderName = config.ProviderName,
                ProviderType = (int)config.ProviderType,
                KeyContainerName = keyParameters.KeyContainerName,
                KeyNumber = keyParameters.KeyNumber,
                Flags = flags | CspProviderFlags.NoPrompt,
                KeyPassword = config.OverrideKeyPins || string.IsNullOrEmpty(keyParameters.Pin) ? storePin : getSecureString(keyParameters.Pin)
            };

            if (config.UseMachineStore)
                // Signing with machine keys requires elevation
                cspParams.Flags |= CspProviderFlags.UseMachineKeyStore;

            return cspParams;
        }

        /// <summary>
        /// Copies the string one character at a time. Both callers check for null or empty before
        /// calling.
        /// </summary>
        static SecureString getSecureString(string password)
        {
            var res = new SecureString();
            foreach (var c in password)
                res.AppendChar(c);
            return res;
        }
    }
}
