/*
 * Reads certificates stored on disk and exposes them as certificates with keys. Each visible file
 * in Config.CertificatesDataPath is an encoded certificate, and its key is a PKCS#12 file with the
 * same name under Config.PfxDataPath. Current loads the directory once and keeps the result;
 * Reload replaces the shared instance and reads the directory again. Keys are not read at load
 * time: each certificate gets a P12LazyPrivateKey, which opens its PKCS#12 file on the first
 * signing or decryption (asking for a password) and caches it. The signature and encryption
 * wrappers each cache the CSP obtained from that key. Removal deletes both files of the matching
 * certificate, and deletes both directories once no visible certificate files are left.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.WebPkiCore.Store.Internal
{
    /// <summary>
    /// This is necessary only to recover and support certificates imported before transitioning from custom store to MacKeychain OS store.
    /// </summary>
    public class LinuxLegacyFileSystemCertificateStore
    {
        /// <summary>
        /// Filled once by loadLegacyCertificates. GetCertificatesWithKey returns this same list
        /// object, not a copy.
        /// </summary>
        private List<PKCertificateWithKey> certificatesWithKey;

        private static LinuxLegacyFileSystemCertificateStore current;
        public static LinuxLegacyFileSystemCertificateStore Current
        {
            get
            {
                // The first access loads the store. Later accesses return the same instance until
                // Reload is called.
                return current ?? (current = Reload());
            }
        }
        /// <summary>
        /// Callers that still hold the previous instance keep its old list. Only Current moves to
        /// the new one.
        /// </summary>
        public static LinuxLegacyFileSystemCertificateStore Reload()
        {
            current = new LinuxLegacyFileSystemCertificateStore();
            current.loadLegacyCertificates();
            return current;
        }

        private LinuxLegacyFileSystemCertificateStore()
        {
            this.certificatesWithKey = new List<PKCertificateWithKey>();
        }

        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            return this.certificatesWithKey;
        }

        public void RemoveCertificate(byte[] thumbprint)
        {
            // With no legacy directory there is nothing to delete, and the directory cleanup below
            // is skipped as well.
            if (!Directory.Exists(Config.CertificatesDataPath))
            {
                return;
            }

            var files = FileSystemUtil.GetDirectoryVisibleFiles(Config.CertificatesDataPath);
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);

                PKCertificate c = PKCertificate.Decode(File.ReadAllBytes(file));
                // The certificate and its key file are paired only by sharing the same file name
                // in the two directories.
                string pfxFileFullName = Path.Combine(Config.PfxDataPath, fileInfo.Name);

                // Only the first matching file is handled, because of the break below. Any later
                // file with the same thumbprint stays on disk.
                if (Util.IsCertificateThumbprint(c, thumbprint))
                {
                    // Each delete has its own try block, so a failure on the certificate file does
                    // not stop the PFX file from being deleted. Errors are only logged.
                    try
                    {
                        File.Delete(fileInfo.FullName);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Error while removing legacy certificate file '{fileInfo.FullName}': {ex}");
                    }
                    try
                    {
                        File.Delete(pfxFileFullName);
                    }
                    catch (Exception destruct)
                    {
                        Logger.Error($"Error while removing legacy PFX file '{pfxFileFullName}': {destruct}");
                    }


                    break;
                }
            }

            // no certificates
            files = FileSystemUtil.GetDirectoryVisibleFiles(Config.CertificatesDataPath);
            // The directory is listed again after the deletion. When no visible files remain, both
            // directories are removed recursively, so a later load finds no directory and returns
            // an empty store.
            if (files == null || !files.Any())
            {
                try
                {
                    Directory.Delete(Config.CertificatesDataPath, true);
                    Directory.Delete(Config.PfxDataPath, true);
                }
                catch (Exception ex)
                {
                    Logger.Error($"No certificates on legacy cert dir ({Config.CertificatesDataPath}), but could not remove dir: {ex}");
                }

                return;
            }
        }

        private void loadLegacyCertificates()
        {
            // A missing directory leaves the list empty rather than raising an error.
            if (!Directory.Exists(Config.CertificatesDataPath))
            {
                return;
            }

            Logger.Trace("Listing linux legacy store certificates");

            var files = FileSystemUtil.GetDirectoryVisibleFiles(Config.CertificatesDataPath);
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);

                PKCertificate c = PKCertificate.Decode(File.ReadAllBytes(file));

                string pfxFileFullName = Path.Combine(Config.PfxDataPath, fileInfo.Name);
                // A certificate with no matching PFX file is logged and skipped, so it never
                // appears in the list.
                if (!File.Exists(pfxFileFullName))
                {
                    Logger.Error("PFX file not found for certificate: " + fileInfo.Name);
                    continue;
                }

                // The key is not read here. P12LazyPrivateKey opens the PFX file only when a
                // signature or decryption first needs it.
                this.certificatesWithKey.Add(new PKCertificateWithKey(c, new P12LazyPrivateKey(pfxFileFullName, c)));
            }
            Logger.Trace($"Found legacy certificates: {this.certificatesWithKey.Count}");
        }

    }

    /// <summary>
    /// A private key that delays reading its PKCS#12 file. Asking it for a CSP returns a wrapper
    /// and does not touch the file; the file is read the first time the wrapper needs the real key.
    /// </summary>
    public class P12LazyPrivateKey : IPrivateKey
    {
        private readonly string p12Filepath;
        private readonly PKCertificate certificate;

        /// <summary>
        /// Stays null until GetCertificateWithKey loads the file successfully. Afterwards it is
        /// reused, so the password is asked for only once per key.
        /// </summary>
        private PKCertificateWithKey certificateWithKey;

        public P12LazyPrivateKey(string p12Filepath, PKCertificate certificate)
        {
            this.p12Filepath = p12Filepath;
            this.certificate = certificate;
            this.certificateWithKey = null;
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            // The public key is taken from the certificate, so Encrypt works without opening the
            // PFX file or asking for a password.
            return new P12LazyEncryptionCsp(this, certificate.SubjectPublicKey);
        }

        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            return new P12LazySignatureCsp(this, digestAlgorithm);
        }

        /// <summary>
        /// On the first call this reads the file, loads it through
        /// Pkcs12Util.LoadAskingForPassword, and caches the first certificate with key from the
        /// result. If that result is null, nothing useful is cached and the next call loads the
        /// file again.
        /// </summary>
        internal PKCertificateWithKey GetCertificateWithKey()
        {
            if (certificateWithKey != null)
            {
                return certificateWithKey;
            }

            // NOTE: First will never be null or empty here, because certificate and p12 passed on constructed
            //       were validated from where this was originally instantiated
            var store = Pkcs12Util.LoadAskingForPassword(File.ReadAllBytes(p12Filepath), certificate);
            this.certificateWithKey = store.GetCertificatesWithKey().FirstOrDefault();
            return this.certificateWithKey;
        }
    }

    /// <summary>
    /// A signature CSP that gets the real CSP from the lazy key on first use. Every sign and verify
    /// call is passed to that CSP.
    /// </summary>
    public class P12LazySignatureCsp : ISignatureCsp
    {
        private readonly P12LazyPrivateKey p12PrivateKey;
        private readonly DigestAlgorithm digestAlgorithm;
        private ISignatureCsp p12Csp;

        public P12LazySignatureCsp(P12LazyPrivateKey p12PrivateKey, DigestAlgorithm digestAlgorithm)
        {
            this.p12PrivateKey = p12PrivateKey;
            this.digestAlgorithm = digestAlgorithm;
        }

        /// <summary>
        /// Returns true before the key has been loaded, because loading happens only when a
        /// signature is actually made.
        /// </summary>
        public bool CanSign => true;

        /// <summary>
        /// The digest algorithm fixed at construction is used to get the real CSP, which is then
        /// kept for all later calls.
        /// </summary>
        private ISignatureCsp getP12Csp()
        {
            if (p12Csp != null)
            {
                return p12Csp;
            }

            p12Csp = p12PrivateKey.GetCertificateWithKey().GetSignatureCsp(digestAlgorithm);
            return p12Csp;
        }

        public byte[] SignData(byte[] buffer)
        {
            return getP12Csp().SignData(buffer);
        }

        public byte[] SignData(Stream inputStream)
        {
            return getP12Csp().SignData(inputStream);
        }

        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            return getP12Csp().SignData(buffer, offset, count);
        }

        public byte[] SignHash(byte[] hash)
        {
            return getP12Csp().SignHash(hash);
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            return getP12Csp().VerifyData(dataSigned, signature);
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            return getP12Csp().VerifyHash(hashSigned, signature);
        }
    }

    /// <summary>
    /// Encrypts with the certificate's public key. It loads the PKCS#12 key only when asked to
    /// decrypt.
    /// </summary>
    public class P12LazyEncryptionCsp : IEncryptionCsp
    {
        private readonly P12LazyPrivateKey privateKey;
        private readonly PublicKey publicKey;
        private IEncryptionCsp p12Csp;

        public P12LazyEncryptionCsp(P12LazyPrivateKey privateKey, PublicKey publicKey)
        {
            this.privateKey = privateKey;
            this.publicKey = publicKey;
        }

        /// <summary>
        /// Checks only that a key object was supplied. It does not check whether the PKCS#12 file
        /// can be opened.
        /// </summary>
        public bool CanDecrypt => privateKey != null;

        public byte[] Decrypt(byte[] data, EncryptionParameters parameters)
        {
            // The first decryption loads the PFX file, which may ask for a password. Later
            // decryptions reuse the cached CSP.
            if (p12Csp == null)
            {
                p12Csp = privateKey.GetCertificateWithKey().GetEncryptionCsp();
            }
            return p12Csp.Decrypt(data, parameters);
        }

        public byte[] Encrypt(byte[] data, EncryptionParameters parameters)
        {
            // Encryption needs only the public key, so it never triggers loading of the PKCS#12
            // file.
            return publicKey.GetEncryptionCsp().Encrypt(data, parameters);
        }
    }
}
