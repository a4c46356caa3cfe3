/*
 * Manages signing keys and certificates across several sources through one shared KeyStore
 * instance. Those sources are software keys generated here and kept as files in
 * Config.KeysDataPath, PKCS#11 tokens, the current user's personal X.509 store, and on Linux or
 * Mac the legacy file store or the keychain. Key generation writes the key file, restricts its
 * permissions, and returns a CSR signed with the new key; AssociatePrivateKey later reads such a
 * file back and attaches it to an issued certificate. Certificate lookup by thumbprint checks the
 * cached signer first, then PKCS#11 tokens before platform stores, and can fall back to a remote
 * device. Two caches are shared across calls, the last located signer and the personal store list,
 * and passing refresh as true clears them before reloading.
 */
using Melsano.Pki;
using Melsano.Pki.Pkcs11;
using Melsano.Pki.Stores;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.CommonApi;
using Melsano.WebPkiCore.Store.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PublicKey = Melsano.Pki.PublicKey;

namespace Melsano.WebPkiCore.Store
{
    public class KeyStore
    {

        internal static string ClassId = "ssO4ZcP+e2ZyggXlcAwgRg==";


        /// <summary>
        /// Set by LocateCertificate and LocateLocalOrRemoteCertificate, and checked first on every
        /// lookup. Both list methods clear it when refresh is true.
        /// </summary>
        private PKCertificateWithKey currentSignerCertificate = null;

        /// <summary>
        /// Filled on the first ListPlatformStoreCertificates call and kept until that method is
        /// called with refresh set to true.
        /// </summary>
        private List<PKCertificateWithKey> pkiCertificatesWithKey = null;


        private static CngProvider _defaultCngProvider;
        private static CngProvider defaultCngProvider
        {
            get
            {
                return _defaultCngProvider ??
                    (_defaultCngProvider = CngProvider.MicrosoftSoftwareKeyStorageProvider);
            }
        }

        private static KeyStore instance;
        /// <summary>
        /// Created on first access. All callers then share the two caches above.
        /// </summary>
        public static KeyStore Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new KeyStore();
                }
                return instance;
            }
        }

        private KeyStore()
        {

        }

        /// <summary>
        /// Always throws, so GenerateRsaKeyPair with nonExportable set to true never returns a CSR.
        /// </summary>
        private Csr generateNonExportableRsaKeyPair(string keyId, int keySize, string subjectName = null)
        {
            throw new WebPkiException("Generating non exportable key is not supported on this platform", ErrorCodes.exception);
        }

        public Csr GenerateRsaKeyPair(string keyId, int keySize, string subjectName = null, bool nonExportable = false)
        {
            if (nonExportable)
            {
                return generateNonExportableRsaKeyPair(keyId, keySize, subjectName);
            }

            var keyPair = RSA.Create(keySize);
            byte[] data = Util.ObfuscateKey(keyPair);

            string filePath = this.getKeyFilePath(keyId);
            File.WriteAllBytes(filePath, data);

            // On Linux and Mac this restricts the file to the owner. If that fails, the error is
            // logged and the key file stays in place.
            secureKeyFile(filePath);

            var signatureAlgorithm = SignatureAlgorithm.SHA256WithRSA;

            return generateCsr(keyPair, signatureAlgorithm, keyId, subjectName);
        }

        /// <summary>
        /// Same flow as the RSA variant, with the curve named by a dotted OID string. The CSR is
        /// signed with SHA256WithECDsa.
        /// </summary>
        public Csr GenerateECKeyPair(string keyId, string curveOid, string subjectName = null)
        {
            var keyPair = ECDsa.Create(ECCurve.CreateFromOid(new Oid(curveOid)));
            byte[] data = Util.ObfuscateKey(keyPair);

            string filePath = this.getKeyFilePath(keyId);
            File.WriteAllBytes(filePath, data);

            secureKeyFile(filePath);

            var signatureAlgorithm = SignatureAlgorithm.SHA256WithECDsa;

            return generateCsr(keyPair, signatureAlgorithm, keyId, subjectName);
        }

        /// <summary>
        /// Reads the software key file for keyId. It throws keyNotFound on Windows or when the file
        /// does not exist.
        /// </summary>
        public IPrivateKey GetPrivateKey(string keyId)
        {
            string keyPath;
            return PrivateKey.GetInstance(getPrivateKey(keyId, out keyPath));
        }

        /// <summary>
        /// Finds the software key whose public key matches the certificate by scanning every key
        /// file.
        /// </summary>
        public IPrivateKey GetPrivateKey(PKCertificate certificate)
        {
            string keyPath;
            return PrivateKey.GetInstance(getPrivateKey(certificate, out keyPath));
        }

        /// <summary>
        /// A single module is wrapped in a list. A null module stays null rather than becoming an
        /// empty list.
        /// </summary>
        public IPrivateKey GetPrivateKey(string keyId, string tokenSerialNumber, string p11Module)
        {
            return GetPrivateKey(
                keyId,
                tokenSerialNumber,
                (p11Module != null ? new List<string> { p11Module } : null)
            );
        }

        /// <summary>
        /// Token key ids are compared as GUIDs: only 16-byte ids are considered, and keyId must
        /// parse as a GUID. If keyId is not a GUID, the Guid constructor throws for each candidate;
        /// each error is caught and logged, and the method ends with keyNotFound.
        /// </summary>
        public IPrivateKey GetPrivateKey(string keyId, string tokenSerialNumber, List<string> p11Modules)
        {

            var token = FindToken(p11Modules, tokenSerialNumber);

            var privateKeys = token.GetPrivateKeys();
            var guidSize = System.Guid.Empty.ToByteArray().Length;

            foreach (var key in privateKeys)
            {
                try
                {
                    // new Guid(byte[]) reads bytes in the same order Guid.ToByteArray writes them,
                    // so a token id only matches if it was stored in that layout.
                    if (key.Id.Length == guidSize && new Guid(key.Id) == new Guid(keyId))
                    {
                        Logger.Trace("Private key found");
                        return Pkcs11PrivateKey.GetInstance(token, key, null);
                    }
                }
                catch (Exception ex)
                {
                    // An error for one key does not stop the search. The remaining keys are still
                    // tried.
                    Logger.Error($"Error while finding keyId '{keyId}' on token '{tokenSerialNumber}'");
                    // Logs the id as lowercase hex with no separators; for example, bytes 0A FF
                    // become "0aff".
                    var id = BitConverter.ToString(key.Id).ToLower().Replace("-", string.Empty);
                    Logger.Error($"Current keId {id} error: {ex}");
                }
            }

            throw new WebPkiException("Could not find token (" + tokenSerialNumber + ") private key with id: " + keyId, ErrorCodes.keyNotFound);
        }


        /// <summary>
        /// On Windows software key files are never looked up here, so every call fails with
        /// keyNotFound.
        /// </summary>
        private AsymmetricAlgorithm getPrivateKey(string keyId, out string keyPath)
        {
            keyPath = null;
            if (PlatformUtil.Platform == Platforms.Windows)
            {
                throw new WebPkiException("Private key not found: " + keyId, ErrorCodes.keyNotFound);
            }
            else
            {
                string filePath = this.getKeyFilePath(keyId);

                if (!File.Exists(filePath))
                {
                    throw new WebPkiException("Private key not found: " + keyId, ErrorCodes.keyNotFound);
                }

                // keyPath is set only once the key has decoded, so callers get a path only
                // together with a key.
                AsymmetricAlgorithm keyPair = Util.DeobfuscateKey(File.ReadAllBytes(filePath));
                keyPath = filePath;
                return keyPair;
            }


        }

        /// <summary>
        /// Decodes every visible file in Config.KeysDataPath and returns the first one whose public
        /// key is equivalent to the certificate's. The file listing order decides which file wins
        /// if several match. Files that fail to decode or compare are logged and skipped, and
        /// keyNotFound is thrown when none match.
        /// </summary>
        private AsymmetricAlgorithm getPrivateKey(PKCertificate certificate, out string keyPath)
        {
            keyPath = null;
            foreach (var keyFile in FileSystemUtil.GetDirectoryVisibleFiles(Config.KeysDataPath))
            {
                try
                {
                    AsymmetricAlgorithm algorithm = Util.DeobfuscateKey(File.ReadAllBytes(keyFile));
                    var publicKey = PublicKey.GetInstance(algorithm);
                    if (publicKey.IsEquivalent(certificate.SubjectPublicKey))
                    {
                        keyPath = keyFile;
                        return algorithm;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error decoding and checking public key match ({keyFile}): {ex}");
                }
            }

            throw new WebPkiException("Private key not found for certificate: " + certificate.SubjectDisplayName, ErrorCodes.keyNotFound);
        }

        /// <summary>
        /// Lists WebPKI signer certificates from certificate repositories (PKCS#11 smart card tokens and HSMs)
        /// </summary>
        /// <param name="refresh">Whether to refresh the lists of available certificates from the certificate stores. Defaults to false</param>
        /// <returns>A list of PKCS#11 certificates with private key found</returns>
        public List<PKCertificateWithKey> ListPkcs11Certificates(bool refresh = false, List<string> pkcs11Modules = null)
        {
            Logger.Trace($"Listing certificates from PKCS#11 store. Refreshing: {refresh}");
            if (refresh)
            {
                // If the certificates are from a refreshed store, discard the signer certificate
                this.currentSignerCertificate = null;
            }
            // refresh and the module list are passed through to P11CertificateStore, and its list
            // is returned unchanged.
            return P11CertificateStore.GetInstance(refresh, pkcs11Modules).GetCertificatesWithKey();
        }

        /// <summary>
        /// Lists certificates from the platform's stores.
        /// 
        /// For WebPKI certificates, first wins...
        /// </summary>
        /// <param name="refresh">Whether to reload the certificate stores</param>
        public List<PKCertificateWithKey> ListPlatformStoreCertificates(bool refresh = false)
        {
            Logger.Trace($"Listing certificates from user personal store. Refreshing: {refresh}");
            
            List<PKCertificateWithKey> osCertificates = null;

            if (refresh)
            {
                // If the certificates are from a refreshed store, discard the signer certificate
                this.currentSignerCertificate = null;
                this.pkiCertificatesWithKey = null;
            }
            // Linux reads the legacy file store and Mac reads the keychain. On any other platform
            // osCertificates stays null, and only the personal store list is returned.
            if (PlatformUtil.Platform == Platforms.Linux)
            {
                osCertificates = refresh ?
                    LinuxLegacyFileSystemCertificateStore.Reload().GetCertificatesWithKey() :
                    LinuxLegacyFileSystemCertificateStore.Current.GetCertificatesWithKey();
            }
            else if (PlatformUtil.Platform == Platforms.Mac)
            {
                osCertificates = refresh ?
                    MacKeychainCertificateStore.Reload().GetCertificatesWithKey() :
                    MacKeychainCertificateStore.Current.GetCertificatesWithKey();
            }

            // The personal store is read through WindowsCertificateStore on every platform, and
            // the result is kept in the cache until a refresh.
            var webPkiCerts = pkiCertificatesWithKey ??= WindowsCertificateStore.LoadPersonalCurrentUser().GetCertificatesWithKey();
            // The union keeps personal store entries first and drops any OS entry the comparer
            // considers equal to one already present. A null OS list is treated as empty.
            return webPkiCerts.Union(
                osCertificates ?? new List<PKCertificateWithKey>(),
                new PKCertificateWithKeyComparer()
            ).ToList();
        }

        public List<PKCertificateWithKey> ListAllCertificates(bool refresh = false, List<string> pkcs11Modules = null)
        {
            // certificates on PKCS#11 repositories goes first, to prevent CSPs from asking for PKCS#11 PIN if cert is loaded by platform store first
            var p11Certificates = ListPkcs11Certificates(refresh, pkcs11Modules);
            var platformCertificates = this.ListPlatformStoreCertificates(refresh);
            // PKCS#11 entries come first in the union, so when a certificate is in both sources
            // the token entry is the one kept.
            return p11Certificates.Union(platformCertificates, new PKCertificateWithKeyComparer()).ToList();
        }

        /// <summary>
        /// Removes a X.509 certificate from the system repositories
        /// </summary>
        /// <param name="thumbprint">The SHA-256 thumbprint of the X.509 certificate</param>
        public void RemoveCertificate(byte[] thumbprint)
        {
            // Records only whether the X.509 store removed a certificate. It decides whether the
            // Mac keychain is also asked to remove it.
            bool found = false;

            X509Store store = new X509Store(
                StoreName.My,
                StoreLocation.CurrentUser,
                OpenFlags.ReadWrite
            );

            try
            {
                foreach (var x509CurrentCert in store.Certificates)
                {
                    // Matches only certificates that have a private key and whose SHA-256 hash of
                    // the DER encoding equals thumbprint. Only the first match is removed.
                    if (x509CurrentCert.HasPrivateKey &&
                        DigestAlgorithm.SHA256.ComputeHash(x509CurrentCert.RawData).SequenceEqual(thumbprint))
                    {
                        store.Remove(x509CurrentCert);
                        found = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is swallowed so that the platform-specific removals below still run.
                Logger.Error($"Error while removing certificate with thumbprint '{Convert.ToBase64String(thumbprint)}' from X509Store: {ex}");
                // nothing (continue executing next statements)
            }
            finally
            {
                store.Close();
            }

            // On Linux the legacy file store is cleaned whether or not the X.509 store had the
            // certificate.
            if (PlatformUtil.Platform == Platforms.Linux)
            {
                LinuxLegacyFileSystemCertificateStore.Current.RemoveCertificate(thumbprint);
            }

            // On Mac the keychain is asked only when the X.509 store did not remove anything.
            if (!found && PlatformUtil.Platform == Platforms.Mac)
            {
                MacKeychainCertificateStore.Current.RemoveCertificate(thumbprint);
            }
        }

        public void SetLoginSigning(bool signing)
        {
            WebPkiLoginProvider.Instance.Signing = signing;
        }

        /// <summary>
        /// Associates a private key with a PKI certificate from certificate stores, for example, for signing with an X.509 certificate, or using WebPKI certificate in X.509 context
        /// </summary>
        /// <param name="certificate">The PKI certificate</param>
        /// <param name="keyId">The id of the stored private key; if empty, the key matching the certificate's public key is searched</param>
        /// <returns>The object with the X.509 certificate</returns>
        public AssociatedCertificate AssociatePrivateKey(PKCertificate certificate, string keyId)
        {

            string keyPath;
            AsymmetricAlgorithm privKey;

            if (string.IsNullOrEmpty(keyId))
            {
                privKey = getPrivateKey(certificate, out keyPath);
            }
            else
            {
                privKey = getPrivateKey(keyId, out keyPath);
            }

            // CopyWithPrivateKey returns a new certificate object, so this key-less instance is
            // left unchanged.
            var x509CertWithoutKey = new X509Certificate2(certificate.EncodedValue);

            X509Certificate2 x509CertWithKey = null;

            // Only RSA and ECDsa keys are accepted. Any other key type throws
            // unsupportedEncryptionAlgorithm.
            if (privKey is RSA rsaKey && rsaKey != null)
            {
                x509CertWithKey = x509CertWithoutKey.CopyWithPrivateKey(rsaKey);
            }
            else if (privKey is ECDsa ecKey && ecKey != null)
            {
                x509CertWithKey = x509CertWithoutKey.CopyWithPrivateKey(ecKey);
            }
            else
            {
                throw new WebPkiException($"Key algorithm not supported: {privKey.GetType()}", ErrorCodes.unsupportedEncryptionAlgorithm);
            }

            // Both lookup paths set keyPath when a key is found, so KeyId becomes the key file's
            // name. That is the sanitized keyId, or the name of the file matched by public key.
            return new AssociatedCertificate
            {
                X509CertificateWithKey = x509CertWithKey,
                KeyFilePath = keyPath,
                KeyId = string.IsNullOrEmpty(keyPath) ? keyId : new FileInfo(keyPath).Name
            };
        }

        public void ImportPkcs12(byte[] pkcs12Content, string password)
        {
            X509Store store = null;
            try
            {
                var osPlatform = PlatformUtil.Platform;

                // On Mac the PKCS#12 key is loaded as exportable; other platforms persist the key
                // so it stays with the certificate in the store.
                X509Certificate2 x509Cert = (osPlatform == Platforms.Mac)
                    ? new X509Certificate2(pkcs12Content, password, X509KeyStorageFlags.Exportable)
                    : new X509Certificate2(pkcs12Content, password, X509KeyStorageFlags.PersistKeySet);

                store = new X509Store(
                    StoreName.My,
                    StoreLocation.CurrentUser,
                    OpenFlags.ReadWrite
                );

                // Imports into the current user's personal store. Errors are logged and rethrown,
                // and the finally block closes the store only if it was created.
                store.Add(x509Cert);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error importing certificate: {ex}");
                throw;
            }
            finally { store?.Close(); }
        }

        public PKCertificateWithKey LocateCertificate(byte[] thumbprint, List<string> pkcs11Modules = null, bool refresh = false)
        {

            // Speed-up check: the certificate might be the current signing certificate (usual case)
            if (Util.IsCertificateThumbprint(currentSignerCertificate?.Certificate, thumbprint))
            {
                Logger.Trace("Got current signer certificate");
                return currentSignerCertificate;
            }

            // Lists all stores, with PKCS#11 tokens first, and takes the first certificate that
            // matches the thumbprint. With refresh set to true, listing also clears the cached
            // signer.
            var certWithKey = ListAllCertificates(refresh, pkcs11Modules)
                .FirstOrDefault(c => Util.IsCertificateThumbprint(c.Certificate, thumbprint));

            // The throw happens before the assignment, so a failed lookup leaves the cache as it
            // was, or cleared if refresh was used.
            currentSignerCertificate = certWithKey ??
                    throw new WebPkiException("No certificate was found with thumbprint: " + Convert.ToBase64String(thumbprint), ErrorCodes.noCertificateFound);

            return certWithKey;
        }

        /// <summary>
        /// Matches on X509Certificate2.Thumbprint, compared case-insensitively, and requires a
        /// private key. Returns null when nothing matches.
        /// </summary>
        public X509Certificate2 LocateX509StoreCertificate(PKCertificate certificate)
        {
            X509Store store = new X509Store(
                StoreName.My,
                StoreLocation.CurrentUser,
                OpenFlags.ReadOnly
            );

            try
            {
                X509Certificate2 cert = new X509Certificate2(certificate.EncodedValue);

                X509Certificate2 certWithKey = null;

                foreach (X509Certificate2 x509 in store.Certificates)
                {
                    if (x509.Thumbprint.Equals(cert.Thumbprint, StringComparison.OrdinalIgnoreCase) && x509.HasPrivateKey)
                    {
                        certWithKey = x509;
                        break;
                    }
                }

                return certWithKey;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Uses the token list without a refresh and returns null rather than throwing. It does not
        /// update the cached signer.
        /// </summary>
        public PKCertificateWithKey LocatePkcs11Certificate(byte[] thumbprint, List<string> pkcs11Modules)
        {
            return ListPkcs11Certificates(false, pkcs11Modules)
                .FirstOrDefault(c => Util.IsCertificateThumbprint(c.Certificate, thumbprint));
        }

        #region private methods
        /// <summary>
        /// The subject is parsed from the DN string using printable strings only. Without a DN, the
        /// common name becomes "Undefine - $" plus keyId; for example, keyId "abc" gives "Undefine
        /// - $abc".
        /// </summary>
        private Csr generateCsr(AsymmetricAlgorithm keyPair, SignatureAlgorithm signatureAlgorithm, string keyId, string subjectName = null)
        {
            var publicKey = PublicKey.GetInstance(keyPair);

            Name subjectNameGenerator;

            if (subjectName != null)
            {
                subjectNameGenerator = NameGenerator.GenerateFromDNString(subjectName, NameGeneratorTypePolicies.PrintableStringsOnly);
            }
            else
            {
                subjectNameGenerator = NameGenerator.GenerateWithCommonNameOnly("Undefine - $" + keyId);
            }

            var csrGenerator = new CsrGenerator
            {
                PublicKey = publicKey,
                Subject = subjectNameGenerator
            };

            var privKey = PrivateKey.GetInstance(keyPair);

            // The bytes to sign are taken after the public key and subject have been set. They are
            // signed with the new key and passed back as a precomputed signature before the CSR is
            // built.
            var toSignBytes = csrGenerator.GetToSignBytes();
            var signature = privKey.GetSignatureCsp(signatureAlgorithm.DigestAlgorithm).SignData(toSignBytes);
            csrGenerator.SetPrecomputedSignature(signatureAlgorithm, signature, toSignBytes);

            return csrGenerator.GenerateCsr();
        }




        public PKCertificateWithKey LocateLocalOrRemoteCertificate(byte[] certificateThumbprint, RemoteDevice device)
        {

            try
            {
                // Any local failure is caught here, not only the not-found case.
                return LocateCertificate(certificateThumbprint);
            }
            catch
            {
                // With no device the original exception is rethrown. Otherwise the certificate is
                // fetched from the mobile store and cached as the signer.
                if (device == null) throw;
            }

            return this.currentSignerCertificate = MobileCertificateStore.GetOrAdd(certificateThumbprint, device);
        }

        public List<Pkcs11Token> LoadTokens(List<string> p11Modules)
        {
            // Always reloads the tokens, so FindToken sees tokens connected since the last
            // listing.
            return P11CertificateStore.GetInstance(true, p11Modules).GetTokens();
        }

        public Pkcs11Token FindToken(List<string> p11Modules, string tokenSerialNumber)
        {
            Logger.Trace("Finding token " + tokenSerialNumber);

            var tokens = LoadTokens(p11Modules);

            // Takes the first token whose serial number equals the requested one exactly. No match
            // throws cryptographicException.
            var token = tokens.FirstOrDefault(t => t.TokenInfo.SerialNumber == tokenSerialNumber);
            if (token == null)
            {
                throw new WebPkiException("Token not found or disconnected. Could not find selected token", ErrorCodes.cryptographicException);
            }

            Logger.Trace("Token found");
            return token;
        }

        private string getKeyFilePath(string keyId)
        {
            // PathUtil.SanitizeFilename builds the file name from keyId, so generation and lookup
            // with the same keyId reach the same file in Config.KeysDataPath.
            return Path.Combine(Config.KeysDataPath, PathUtil.SanitizeFilename(keyId, "key.none"));
        }

        private void secureKeyFile(string filePath)
        {
            // Does nothing on other platforms. On Linux and Mac the file mode becomes owner read
            // and write only.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                try
                {
                    File.SetUnixFileMode(
                        filePath,
                        // File owner can read for signing
                        UnixFileMode.UserRead | UnixFileMode.UserWrite);
                }
                catch (Exception ex)
                {
                    // A failure is logged and not rethrown, so key generation still returns its
                    // CSR.
                    Logger.Error($"Could not set secure file permissions: {ex}");
                }
            }
        }

        #endregion
    }
}
