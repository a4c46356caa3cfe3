/*
 * Adapts a Windows certificate's private key to the IPrivateKey, ISignatureCsp and IEncryptionCsp
 * interfaces. WebPkiCapiKey resolves the key on first use, from the PrivateKey property or, if
 * that throws and the certificate has a CNG key, from GetCngPrivateKey. A key held by one of the
 * listed legacy providers is then reopened from the same container. Each request picks an
 * implementation by key type: RSACryptoServiceProvider goes to the WebPkiRSA classes, an RSA
 * CngKey goes to RsaSignatureCng or RsaEncryptionCng, and anything else throws
 * NotSupportedException. Verification and encryption go to the certificate's public key where one
 * is supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;
using Melsano.Security.Cryptography.X509Certificates;
using Melsano.Security.Cryptography;
using RSACng = Melsano.Security.Cryptography.RSACng;
using PublicKey = Melsano.Pki.PublicKey;

namespace Melsano.WebPKI.API.PKI {
    internal class WebPkiCapiKey : IPrivateKey {

        private static readonly string MS_ENHANCED_PROV = "Microsoft Enhanced Cryptographic Provider v1.0";
        private static readonly string MS_STRONG_PROV = "Microsoft Strong Cryptographic Provider";
        private static readonly string MS_BASE_PROV = "Microsoft Base Cryptographic Provider v1.0";

        /// <summary>
        /// Typed as object because it may hold an RSACryptoServiceProvider, a CngKey or whatever
        /// PrivateKey returned, and the CSP getters test its runtime type.
        /// </summary>
        private object privateKey;
        private X509Certificate2 x509Certificate;
        /// <summary>
        /// Stays false if reading the key throws, so the next call retries; once the conversion
        /// step is reached it becomes true even when that step fails.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// initialize matches a key's ProviderName against this list by exact string, so only keys
        /// in these three providers are reopened.
        /// </summary>
        private List<string> rsaFullProviders = new List<string>() { MS_ENHANCED_PROV, MS_STRONG_PROV, MS_BASE_PROV };

        public WebPkiCapiKey(X509Certificate2 x509Certificate)
        {
            this.x509Certificate = x509Certificate;
            this.initialized = false;
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            initialize();
            // The certificate is decoded again on each call to get the subject public key, which
            // the returned CSP uses for Encrypt.
            var xPKCert = PKCertificate.Decode(x509Certificate.RawData);

            if (privateKey is RSACryptoServiceProvider)
                return new WebPkiRSAEncryptionCsp((RSACryptoServiceProvider)privateKey, xPKCert.SubjectPublicKey);
            else if (privateKey is CngKey && ((CngKey) privateKey).AlgorithmGroup == CngAlgorithmGroup.Rsa)
            {
                Util.Trace("Creating RSA CNG Enc provider for certificate " + x509Certificate.Subject);
                return new RsaEncryptionCng((CngKey) privateKey, xPKCert.SubjectPublicKey);
            }
            else
                throw new NotSupportedException();
        }

        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            initialize();
            if (privateKey is RSACryptoServiceProvider)
                return new WebPkiRSASignatureCsp(digestAlgorithm, (RSACryptoServiceProvider)privateKey);
            else if (privateKey is CngKey && ((CngKey) privateKey).AlgorithmGroup == CngAlgorithmGroup.Rsa)
            {
                Util.Trace("Creating RSA CNG provider for certificate " + x509Certificate.Subject);
                // Verification goes through the certificate's public key, while signing uses the
                // CNG private key.
                var publicKeyCsp = PKCertificate.Decode(x509Certificate.RawData).GetSignatureCsp(digestAlgorithm);
                // The key size comes from the certificate's public key, not from the CngKey.
                var rsaCsp = new RSACng((CngKey)privateKey, x509Certificate.PublicKey.Key.KeySize);
                return new RsaSignatureCng(digestAlgorithm, rsaCsp, publicKeyCsp);
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Runs once per instance. Each CSP getter calls it first, so privateKey is set before its
        /// type is tested.
        /// </summary>
        private void initialize()
        {
            if (initialized)
                return;

            try
            {
                privateKey = x509Certificate.PrivateKey;
            }
            catch
            {
                // The CNG fallback applies only when reading PrivateKey threw; otherwise the
                // original exception is rethrown unchanged.
                if (x509Certificate.HasCngKey())
                {
                    Util.Trace("CNG private key supported");
                    privateKey = x509Certificate.GetCngPrivateKey();
                }
                else
                {
                    throw;
                }
            }

            // PrivateKey can return without throwing yet give null, and the getters below cannot
            // dispatch on null.
            if (privateKey == null)
                throw new Exception("PrivateKey is null");

            try
            {
                if (privateKey is RSACryptoServiceProvider)
                {
                    RSACryptoServiceProvider rsaCsp = (RSACryptoServiceProvider)privateKey;
                    CspKeyContainerInfo cspInfo = rsaCsp.CspKeyContainerInfo;
                    if (this.rsaFullProviders.Contains(cspInfo.ProviderName))
                    {
                        Util.Trace("Old provider found : {0}", cspInfo.ProviderName);
                        // If public key extraction using CAPI succeeds...
                        byte[] modulus1 = rsaCsp.ExportCspBlob(false);

                        //...search for a new container and instantiate
                        try
                        {
                            // Same container name, key number and machine-store choice as the
                            // current key, with no provider name set, so the provider falls to
                            // CspParameters defaults.
                            CspParameters newCsp = new CspParameters() {
                                KeyContainerName = cspInfo.KeyContainerName,
                                KeyNumber = (int)cspInfo.KeyNumber,
                                Flags = cspInfo.MachineKeyStore ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags
                            };
                            // PersistKeyInCsp = true keeps the provider from deleting the
                            // container's key when this object is disposed.
                            RSACryptoServiceProvider newRsaCsp = new RSACryptoServiceProvider(newCsp) { PersistKeyInCsp = true };

                            //...and check if public key matches.
                            if (!newRsaCsp.ExportCspBlob(false).SequenceEqual(modulus1))
                                throw new Exception("CSP conversion corrupted public key");

                            this.privateKey = newRsaCsp;
                            Util.Trace("New provider assigned: {0}", newRsaCsp.CspKeyContainerInfo.ProviderName);
                        }
                        catch (CryptographicException ex)
                        {
                            // A CryptographicException leaves the original key in place and is
                            // only logged, so callers still get a working CSP.
                            Util.Log("Error converting CSP: " + ex);
                        }
                    }
                }
            }
            finally
            {
                this.initialized = true;
            }
        }



    }

    /// <summary>
    /// Signs with an RSACng built over a CNG key. Verifies through publicKeyCsp when one was given,
    /// else through the same RSACng.
    /// </summary>
    internal class RsaSignatureCng : ISignatureCsp
    {
        private ISignatureCsp publicKeyCsp;
        private RSACng rsaCng;

        internal RsaSignatureCng(DigestAlgorithm digestAlgorithm, RSACng rsaCng, ISignatureCsp publicKeyCsp = null)
        {
            this.publicKeyCsp = publicKeyCsp;
            this.rsaCng = rsaCng;
            // The hash algorithm is fixed here for every later call. ToCng throws
            // NotSupportedException for digests outside its table.
            this.rsaCng.SignatureHashAlgorithm = digestAlgorithm.ToCng();
        }

        public bool CanSign
        {
            // Reports true without checking the key, because this class is only built over a
            // private CNG key.
            get { return true; }
        }

        public byte[] SignData(byte[] buffer)
        {
            return this.rsaCng.SignData(buffer);
        }

        public byte[] SignData(System.IO.Stream inputStream)
        {
            return this.rsaCng.SignData(inputStream);
        }

        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            return this.rsaCng.SignData(buffer, offset, count);
        }

        public byte[] SignHash(byte[] hash)
        {
            return this.rsaCng.SignHash(hash);
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            // Verifying with the public-key CSP where there is one keeps verification off the
            // private-key object.
            if (this.publicKeyCsp == null)
                return this.rsaCng.VerifyData(dataSigned, signature);
            return this.publicKeyCsp.VerifyData(dataSigned, signature);
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            if (this.publicKeyCsp == null)
                return this.rsaCng.VerifyHash(hashSigned, signature);
            return this.publicKeyCsp.VerifyHash(hashSigned, signature);
        }
    }

    static class CngExtensions
    {
        /// <summary>
        /// Looks the digest up in the table below, e.g. DigestAlgorithm.SHA256 gives
        /// CngAlgorithm.Sha256. Any digest not in the table throws NotSupportedException.
        /// </summary>
        public static CngAlgorithm ToCng(this DigestAlgorithm algorithm)
        {
            if (!CngDigestAlgorithmsDic.ContainsKey(algorithm))
                throw new NotSupportedException();
            return CngDigestAlgorithmsDic[algorithm];
        }

        /// <summary>
        /// The only table that ToCng reads; supporting another digest means adding an entry here.
        /// </summary>
        public static Dictionary<DigestAlgorithm, CngAlgorithm> CngDigestAlgorithmsDic =
            new Dictionary<DigestAlgorithm, CngAlgorithm>() {
                { DigestAlgorithm.MD5, CngAlgorithm.MD5 },
                { DigestAlgorithm.SHA1, CngAlgorithm.Sha1 },
                { DigestAlgorithm.SHA256, CngAlgorithm.Sha256 },
                { DigestAlgorithm.SHA384, CngAlgorithm.Sha384 },
                { DigestAlgorithm.SHA512, CngAlgorithm.Sha512 }
            };
    }

    /// <summary>
    /// Decrypts with a CNG private key and encrypts through the public key, so Encrypt never
    /// touches the private key.
    /// </summary>
    class RsaEncryptionCng : IEncryptionCsp
    {
        private readonly CngKey privateKey;
        private readonly PublicKey publicKey;

        public RsaEncryptionCng(CngKey privateKey, PublicKey publicKey)
        {
            this.privateKey = privateKey;
            this.publicKey = publicKey;
        }

        public bool CanDecrypt {
            get {
                // Checks only that a key reference is held, not that it can decrypt.
                return this.privateKey != null;
            }
        }

        public byte[] Decrypt(byte[] data, EncryptionParameters parameters)
        {
            // A new RSACng is built per call, sized from the public key, with the padding chosen
            // from the parameters.
            var csp = new RSACng(this.privateKey, this.publicKey.KeySize) { EncryptionPaddingMode = this.getPadding(parameters) };
            return csp.DecryptValue(data);
        }

        public byte[] Encrypt(byte[] data, EncryptionParameters parameters)
        {
            return publicKey.GetEncryptionCsp().Encrypt(data, parameters);
        }

        /// <summary>
        /// Accepts only RSAEncryption values equal (==) to OaepSHA1 or Pkcs1. Another type throws
        /// ArgumentException; another RSAEncryption value throws NotSupportedException.
        /// </summary>
        private AsymmetricPaddingMode getPadding(EncryptionParameters parameters)
        {
            if (!(parameters is RSAEncryption))
                throw new ArgumentException(string.Format("Unknown encryption parameter type: {0}", parameters.GetType()), "parameters");
            var par = parameters as RSAEncryption;
            if (par == RSAEncryption.OaepSHA1)
                return AsymmetricPaddingMode.OaepSHA1;
            else if (par == RSAEncryption.Pkcs1)
                return AsymmetricPaddingMode.Pkcs1;
            else
                throw new NotSupportedException(string.Format("Not supported RSA encryption padding parameter: {0}", par));
        }
    }
}
