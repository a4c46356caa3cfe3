using Melsano.Pki;
using Melsano.Pki.Pkcs11.Exceptions;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Api;
using Melsano.WebPkiCore.Gui;
using Net.Pkcs11Interop.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.WebPkiCore
{
    internal static class Util
    {
        internal static readonly string ClassId = "9SWpuM6Lb29gJaut7npg/w==";

        public static DigestAlgorithm ResolveDigestAlgorithm(string identifier)
        {
            if (!DigestAlgorithm.TryGetInstanceByOid(identifier, out DigestAlgorithm dAlg) &&
                    !DigestAlgorithm.TryGetInstanceByName(identifier, out dAlg))
            {
                throw new WebPkiException("Unknown digest algorithm: " + identifier, ErrorCodes.not_found_digest_algorithm);
            }

            return dAlg;
        }

        public static bool IsCertificateThumbprint(PKCertificate certificate, byte[] thumbprint)
        {
            if (certificate == null) return false;

            return thumbprint.SequenceEqual(certificate.ThumbprintSHA256) || thumbprint.SequenceEqual(certificate.ThumbprintSHA1);
        }

        public static List<string> MergeP11Modules(IEnumerable<string> m1, IEnumerable<string> m2)
        {
            if (m1 == null || m2 == null)
            {
                var m = m1 ?? m2 ?? new List<string>();

                return m.ToList();
            }

            return m1.Union(m2, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static bool TryCreateMapped(this Exception ex, out WebPkiException mapped, out bool p11Failure)
        {
            mapped = null;
            p11Failure = false;

            // Already mapped
            if (ex is WebPkiException webPkiEx)
            {
                mapped = webPkiEx;
                return true;
            }

            // Map .NET Crypto exceptions
            if (ex is CryptographicException)
            {
                var hresult = Marshal.GetHRForException(ex);

                if (hresult == NetCryptoErrors.KeysetNotDefined)
                {
                    mapped = new WebPkiException(ex.Message, ex, ErrorCodes.must_configure_local_machine_profile_en_windows_registry) 
                    { 
                        UserMessage = Localization.GetString(Localization.Messages.KeysetNotDefined) 
                    };
                    return true;
                }

                if (hresult == NetCryptoErrors.NoKey || hresult == NetCryptoErrors.BadKeyset)
                {
                    mapped = new WebPkiException(ex.Message, ex, ErrorCodes.not_found_requested_certififcate);
                    return true;
                }

                if (hresult == NetCryptoErrors.BadAlgorithmId)
                {
                    mapped = new WebPkiException(ex.Message, ex, ErrorCodes.bad_keyset);
                    return true;
                }

                if (hresult == NetCryptoErrors.BadProviderType)
                {
                    mapped = new WebPkiException(ex.Message, ex, ErrorCodes.bad_providertype);
                    return true;
                }
                                
                if (ex.Message.Contains("the operation was canceled by the user", StringComparison.OrdinalIgnoreCase))
                {
                    mapped = new WebPkiException(Localization.GetString(Localization.Messages.UserCancelled), ex, ErrorCodes.action_cancelled);

                    return true;
                }

                Logger.Error($"Could not map exception ({hresult}) {ex.GetType()}: {ex}");
            }

            // Map .NET PKI
            if (ex is Pkcs11NotSupportedException)
            {
                mapped = new WebPkiException(ex.Message, ErrorCodes.token_not_supported);
                p11Failure = true;
                return true;
            }
            
            if (ex is Pkcs11KeyNotFoundException)
            {
                mapped = new WebPkiException(ex.Message, ErrorCodes.not_found_requested_certififcate);
                p11Failure = true;
                return true;
            }

            // Map eventual .NET PKCS#11 Exception
            if (ex is Pkcs11Exception)
            {
                p11Failure = true;

                var p11Ex = ex as Pkcs11Exception;

                if (p11Ex.RV == CKR.CKR_TOKEN_NOT_PRESENT || p11Ex.RV == CKR.CKR_SESSION_HANDLE_INVALID)
                {
                    mapped = new WebPkiException("Token not found or disconnected. Could not find selected token", ex, ErrorCodes.not_found_requested_token);

                    return true;
                }

                if (p11Ex.RV == CKR.CKR_PIN_EXPIRED)
                {
                    mapped = new WebPkiException("The user PIN is expired", ex, ErrorCodes.generic_p11_error) 
                    { 
                        UserMessage = Localization.GetString(Localization.Messages.PinExpired) 
                    };

                    return true;
                }

                mapped = new WebPkiException("Error on PKCS#11", ex, ErrorCodes.generic_p11_error);

                return true;
            }

            return false;
        }

        private static PbeParameters CreatePkiCompatiblePbeParameters()
        {
            return new PbeParameters(
                encryptionAlgorithm: PbeEncryptionAlgorithm.TripleDes3KeyPkcs12,
                hashAlgorithm: HashAlgorithmName.SHA1, // Using SHA1 instead of SHA256
                iterationCount: 64000 // Iterations recommended by PKI SDK
            );
        }

        private static PbeParameters CreatePbeParameters()
        {
            return new PbeParameters(
                encryptionAlgorithm: PbeEncryptionAlgorithm.Aes256Cbc,
                hashAlgorithm: HashAlgorithmName.SHA256, // SHA256 is more modern
                iterationCount: 64000 // Iterations recommended by PKI SDK
            );
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static byte[] ObfuscateKey(AsymmetricAlgorithm asymmetricKey)
        {
            var defaultBytes = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

            var s1 = Convert.FromBase64String(BaseWindow.ClassId);
            var s2 = Convert.FromBase64String(Logger.ClassId);

            var combined = new byte[s1.Length + s2.Length];
            System.Array.Copy(s1, 0, combined, 0, s1.Length);
            System.Array.Copy(s2, 0, combined, s1.Length, s2.Length);

            for (var i = 0; i < combined.Length; i++)
            {
                combined[i] = (byte)((combined[i] + combined[(i + 1) % combined.Length]) % 256);
            }

            var stringPassword = Convert.ToBase64String(xor(combined, defaultBytes));

            return asymmetricKey.ExportEncryptedPkcs8PrivateKey(stringPassword, CreatePbeParameters());
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static AsymmetricAlgorithm DeobfuscateKey(byte[] pkcs8Encrypted)
        {
            var defaultBytes = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

            var s1 = Convert.FromBase64String(BaseWindow.ClassId);
            var s2 = Convert.FromBase64String(Logger.ClassId);

            var assemblyBytes = new byte[s1.Length + s2.Length];
            System.Array.Copy(s1, 0, assemblyBytes, 0, s1.Length);
            System.Array.Copy(s2, 0, assemblyBytes, s1.Length, s2.Length);

            for (var i = 0; i < assemblyBytes.Length; i++)
            {
                assemblyBytes[i] = (byte)((assemblyBytes[i] + assemblyBytes[(i + 1) % assemblyBytes.Length]) % 256);
            }

            var stringPassword = Convert.ToBase64String(xor(assemblyBytes, defaultBytes));

            try
            {
                var rsa = RSA.Create();
                rsa.ImportEncryptedPkcs8PrivateKey(
                    stringPassword,
                    pkcs8Encrypted,
                    out _
                );
                return rsa;
            }
            catch (Exception ex)
            {
                Logger.Info($"Not able to open key as RSA: {ex}");
            }

            try
            {
                var ecdsa = ECDsa.Create();
                ecdsa.ImportEncryptedPkcs8PrivateKey(
                    stringPassword,
                    pkcs8Encrypted,
                    out _
                );
                return ecdsa;
            }
            catch (Exception ex)
            {
                Logger.Info($"Not able to open key as ECDsa: {ex}");
            }

            throw new WebPkiException("Could not load private key: Invalid password or unsupported key format.", ErrorCodes.not_found_digest_algorithm);
        }

        public static TokenModel ToModel(this Melsano.Pki.Pkcs11.Pkcs11Token token)
        {
            return new TokenModel()
            {
                Pkcs11Module = token.Library,
                Initialized = token.TokenInfo.TokenInitialized,
                Label = token.TokenInfo.Label,
                Manufacturer = token.TokenInfo.Manufacturer,
                Model = token.TokenInfo.Model,
                SerialNumber = token.TokenInfo.SerialNumber,
                SlotDescription = token.SlotInfo.Description,
                SlotManufacturer = token.SlotInfo.Manufacturer,
                Mechanisms = new MechanismsModel()
                {
                    RsaGenerateKeyPair = token.Mechanisms.RsaGenerateKeyPair,
                    RsaMaxKeySize = token.Mechanisms.RsaMaxKeySize,
                    RsaMinKeySize = token.Mechanisms.RsaMinKeySize
                }
            };
        }

        public static string CreateKeyId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static string FormatTokenKeyId(byte[] id)
        {
            // CKA_ID is the PKCS#11 attribute that contains the id of the certificate on the token. 
            // This id is not guaranteed to be unique or stable, bu it is the most convenient way 
            // of identifying a certificate in the token. 
            // 
            // When the CKA_ID has the size of a GUID, it is formatted as a GUID without dashes.
            // In most other cases the CKA_ID contains a SHA-1 value, which is formatted in hex.

            if (id.Length == Guid.Empty.ToByteArray().Length)
            {
                // format without dashes
                return (new Guid(id)).ToString().Replace("-", string.Empty);
            }

            // format hex on lower case, as preconized by the web pki client
            return BitConverter.ToString(id).ToLower().Replace("-", "");
        }

        public static Encoding GetEncoding(Dictionary<string, string> headers)
        {
            if (headers != null && headers.Any())
            {

                return GetEncoding(headers.FirstOrDefault(h =>
                    h.Key.Replace("-", string.Empty).Equals("ContentType", StringComparison.InvariantCultureIgnoreCase)).Value);
            }
            Logger.Trace("No headers, using default UTF-8 encoding");
            return Encoding.UTF8;
        }

        public static Encoding GetEncoding(string contentType)
        {
            if (!string.IsNullOrEmpty(contentType))
            {
                var charsetMatch = Regex.Match(contentType, "charset=\"?([-_a-z0-9]+)", RegexOptions.IgnoreCase);

                if (charsetMatch.Success)
                {
                    try
                    {
                        return Encoding.GetEncoding(charsetMatch.Groups[1].Value);
                    }
                    catch (Exception eex)
                    {
                        throw new WebPkiException("Could not get charset encoding " + charsetMatch.Groups[1].Value, eex, ErrorCodes.internal_error);
                    }
                }
            }
            Logger.Trace("No Content-Type charset match, using default UTF-8 encoding");
            return Encoding.UTF8;
        }

        public static bool TryWriteCancellation()
        {
            try
            {
                System.IO.File.WriteAllText(Config.CancellationFilePath, DateTimeOffset.Now.ToString("u"), Encoding.ASCII);

                return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        public static bool TryReadCancellation(out DateTimeOffset cancellationDate)
        {
            cancellationDate = DateTimeOffset.MinValue;

            if (System.IO.File.Exists(Config.CancellationFilePath) == false)
                return false;

            try
            {
                return DateTimeOffset.TryParse(System.IO.File.ReadAllText(Config.CancellationFilePath, Encoding.ASCII), out cancellationDate);
            }
            catch
            {
                // ignored
            }

            return false;
        }

        public static void SetupPkcs11LibResolver()
        {
#if _NET8
            if (PlatformUtil.Platform == Platforms.Linux)
            {
                // Use NativeLibrary.SetDllImportResolver to redirect .so -> .so.0
                NativeLibrary.SetDllImportResolver(Melsano.Pki.Pkcs11.Pkcs11Util.InternalLibAssembly, customDllImportResolver);
            }
#endif
        }

        private static IntPtr customDllImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? dllImportSearchPath)
        {
#if _NET8
            var mappedName = Melsano.Pki.Pkcs11.Pkcs11Util.MapLibrary(libraryName);

            if (mappedName != libraryName)
            {
                try
                {
                    Logger.Trace("Load mapped lib attempt: " + mappedName);
                    // Attempt to load the mapped library
                    return NativeLibrary.Load(mappedName, assembly, dllImportSearchPath);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error on mapped lib attempt {mappedName}: {ex}");
                }
            }
#endif
            // Default to original library if no mapping or mapping failed
            return NativeLibrary.Load(libraryName, assembly, dllImportSearchPath);
        }

        private static byte[] xor(byte[] a, byte[] b)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));
            if (b == null)
                throw new ArgumentNullException(nameof(b));

            if (a.Length != b.Length)
            {
                throw new ArgumentException("The arrays must have the same size");
            }

            var res = new byte[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                res[i] = (byte)(a[i] ^ b[i]);
            }
            return res;
        }

    }
}
