using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Versioning;

using Microsoft.Extensions.Logging;

using Melsano.Pki;
using System.Text;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// <see cref="BaseKeyStoreCsp{TKeyParams}" /> implementation to interface with the Next Generation Crypto (CNG) APIs in Windows.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa376210.aspx
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class CngKeyStoreCsp : BaseKeyStoreCsp<CngKeyParameters>
    {
        readonly CngKeyStoreConfig config;
        readonly CngProvider provider;

        public CngKeyStoreCsp(CngKeyStoreConfig config)
            : base(config.Name)
        {
            this.config = config;
            // One provider object is built from the configured name and shared by every create and
            // open call.
            this.provider = new CngProvider(config.ProviderName);
        }

        protected override Task<CngKeyParameters> CreateRSAKeyAsync(string name, int size)
        {
            var keyParams = new CngKeyParameters 
            { 
                KeyName = name, 
                Pin = config.RememberKeyPins ? config.Pin : null 
            };

            var cngParams = new CngKeyCreationParameters
            {
                Provider = provider,
                KeyCreationOptions = config.UseMachineStore ? CngKeyCreationOptions.MachineKey : CngKeyCreationOptions.None
            };

            // The key length property is the size as a 4-byte integer in machine byte order, e.g.
            // 2048 bits becomes 00 08 00 00 on little-endian.
            cngParams.Parameters.Add(new CngProperty(KeyPropertyNames.Length, BitConverter.GetBytes(size), CngPropertyOptions.None));
            // The store PIN, not a per-key PIN, is attached at creation time.
            if (!string.IsNullOrEmpty(config.Pin))
                cngParams.Parameters.Add(getPinProperty(config.Pin));

            // Create persists the key under its name; the returned handle is not kept.
            CngKey.Create(CngAlgorithm.Rsa, keyParams.KeyName, cngParams);
            return Task.FromResult(keyParams);
        }

        protected override Task<PublicKey> GetPublicKeyAsync(CngKeyParameters keyParams)
        {
            using (var key = openKey(keyParams))
            {
                var rsaCng = new RSACng(key);
                var rsaParams = rsaCng.ExportParameters(false);
                return Task.FromResult((PublicKey)new RSAPublicKey(rsaParams));
            }
        }

        /// <summary>
        /// Signatures always use PKCS#1 v1.5 padding.
        /// </summary>
        protected override Task<byte[]> SignHashAsync(CngKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken)
        {
            using (var key = openKey(keyParams))
            {
                var rsaCng = new RSACng(key);
                var signedHash = rsaCng.SignHash(hash, hashAlgorithm, RSASignaturePadding.Pkcs1);
                return Task.FromResult(signedHash);
            }
        }

        private CngKey openKey(CngKeyParameters keyParams)
        {
            // Silent keeps the provider from showing UI; machine keys need the extra flag or the
            // user store is searched.
            var openOptions = CngKeyOpenOptions.Silent;
            if (config.UseMachineStore)
                openOptions |= CngKeyOpenOptions.MachineKey;

            try
            {
                var result = CngKey.Open(keyParams.KeyName!, provider, openOptions);

                // local pin takes precedence over CngKeyParameters pins
                var pin = config.OverrideKeyPins || string.IsNullOrEmpty(keyParams.Pin) ? config.Pin : keyParams.Pin;
                if (!string.IsNullOrEmpty(pin))
                    result.SetProperty(getPinProperty(pin!));

                return result;
            }
            catch (Exception ex) when (ex.HResult == (int)ErrorCodes.KeyDoesNotExist)
            {
                throw new KeyStoreKeyNotFoundException($"Key {keyParams.KeyName} not found on CNG provider {config.ProviderName}", KeyStoreName, keyParams, ex);
            }
        }

        private CngProperty getPinProperty(string pin)
        {
            // The PIN is sent as UTF-16 with a two-byte zero terminator, e.g. "1234" takes 8 bytes
            // plus 2.
            var tmp = new byte[Encoding.Unicode.GetByteCount(pin) + 2];
            Encoding.Unicode.GetBytes(pin, 0, pin.Length, tmp, 0);
            return new CngProperty(KeyPropertyNames.Pin, tmp, CngPropertyOptions.None);
        }

        enum ErrorCodes
        {
            /// <summary>
            /// The operation completed successfully.
            /// </summary>
            Success = 0,

            /// <summary>
            /// The data was invalid.
            /// </summary>
            BadSignature = -2146893818,

            /// <summary> 
            /// The key was not found on the card. It may be on a different card.
            /// The caller should use the appropriate UI to determine the correct card(s) to access.
            /// </summary> 
            NotFound = -2146893807,

            /// <summary>
            /// The key was not found on the card. It may be on a different card.
            /// The caller should use the appropriate UI to determine the correct card(s) to access.
            /// </summary>
            KeyDoesNotExist = -2146893802,

            /// <summary>
            /// The output buffer size is too small to hold the return value.
            /// </summary>
            BufferTooSmall = -2146893784,

            /// <summary>
            /// No more data is available.
            /// </summary>
            NoMoreItems = -2146893782
        }

        /// <summary>
        /// Property names passed to CNG must match these strings exactly.
        /// </summary>
        private static class KeyPropertyNames
        {
            internal const string Algorithm = "Algorithm Name";
            internal const string AlgorithmGroup = "Algorithm Group";
            internal const string ExportPolicy = "Export Policy";
            internal const string KeyType = "Key Type";
            internal const string KeyUsage = "Key Usage";
            internal const string Length = "Length";
            internal const string Name = "Name";
            internal const string ParentWindowHandle = "HWND Handle";
            internal const string PublicKeyLength = "PublicKeyLength";
            internal const string ProviderHandle = "Provider Handle";
            internal const string UIPolicy = "UI Policy";
            internal const string UniqueName = "Unique Name";
            internal const string UseContext = "Use Context";

            internal const string ClrIsEphemeral = "CLR IsEphemeral";
            internal const string Pin = "SmartCardPin";
            internal const string PinPrompt = "SmartCardPinPrompt";
            internal const string SecurePin = "SmartCardSecurePin";
        }
    }
}
