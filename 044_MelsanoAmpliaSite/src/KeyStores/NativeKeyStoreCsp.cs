/*
 * Creates RSA or EC keys in software and wraps each in a self-signed certificate. The certificate
 * and its private key are saved in the personal (My) X509 store of the local machine or of the
 * current user, as configured. Key creation runs completeKeyCreation, which calls
 * issueSelfSignedCertificate and then storeKey, and only the resulting thumbprint is kept in
 * NativeKeyParameters. Reading the public key and signing both go through getCertificate, which
 * finds the certificate again by that thumbprint. All work is synchronous and is returned as
 * already completed tasks.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using System;
using System.Threading.Tasks;
using PublicKey = Melsano.Pki.PublicKey;

namespace Melsano.Amplia.Site.KeyStores
{
    public class NativeKeyStoreCsp : BaseKeyStoreCsp<NativeKeyParameters>
    {
        private readonly NativeKeyStoreConfig config;

        /// <summary>
        /// storeKey picks MachineKeySet or UserKeySet from the same UseMachineStore flag, so
        /// lookups search the same location the key was saved to.
        /// </summary>
        protected StoreLocation StoreLocation => config.UseMachineStore ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;

        public NativeKeyStoreCsp(NativeKeyStoreConfig config) : base(config.Name)
        {
            this.config = config;
        }

        protected override Task<NativeKeyParameters> CreateRSAKeyAsync(string name, int size)
        {
            // size is the RSA modulus length in bits, passed straight to RSA.Create.
            var rsa = RSA.Create(size);
            var keyParams = completeKeyCreation(name, rsa);
            return Task.FromResult(keyParams);
        }

        protected override Task<NativeKeyParameters> CreateECKeyAsync(string name, string curveOid)
        {
            // curveOid is a dotted OID string, which CreateFromOid resolves to a named curve.
            var curve = ECCurve.CreateFromOid(new Oid(curveOid));
            var ecdsa = ECDsa.Create(curve);
            var keyParams = completeKeyCreation(name, ecdsa);
            return Task.FromResult(keyParams);
        }

        /// <summary>
        /// The certificate has to be issued before storing, because storeKey attaches the private
        /// key to it. Afterward, the thumbprint is the only handle the caller gets back.
        /// </summary>
        private NativeKeyParameters completeKeyCreation(string name, AsymmetricAlgorithm key)
        {
            var cert = issueSelfSignedCertificate(name, key);

            var storeThumbprint = storeKey(key, cert);

            var keyParams = new NativeKeyParameters
            {
                CertThumb = storeThumbprint
            };
            return keyParams;
        }

        protected override Task<PublicKey> GetPublicKeyAsync(NativeKeyParameters keyParams)
        {
            var cert = getCertificate(keyParams);

            // The public key is read back from the stored certificate, not from the in-memory key.
            var publicKey = cert.GetCertificatePublicCsp();
            var pkiPublicKey = PublicKey.GetInstance(publicKey);

            return Task.FromResult(pkiPublicKey);
        }

        protected override Task<byte[]> SignHashAsync(NativeKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, System.Threading.CancellationToken _)
        {
            var cert = getCertificate(keyParams);

            var privateKey = cert.GetCertificatePrivateCsp();
            // hash is already a digest; the algorithm name only selects the matching
            // DigestAlgorithm for the signature format.
            var signtureProvider = PrivateKey.GetInstance(privateKey).GetSignatureCsp(DigestAlgorithm.GetInstanceByHashAlgorithmName(hashAlgorithm));
            var signature = signtureProvider.SignHash(hash);

            return Task.FromResult(signature);
        }

        /// <summary>
        /// Builds a CSR and then a certificate, both signed by the new key itself with the default
        /// digest. Each uses the same precomputed-signature flow: get the bytes to sign, sign them
        /// with sigProv, then feed the signature back in.
        /// </summary>
        private PKCertificate issueSelfSignedCertificate(string name, AsymmetricAlgorithm key)
        {
            var digestAlgorithm = CryptoUtil.DefaultDigestAlgorithm;

            var publicKey = PublicKey.GetInstance(key);
            var sigAlg = publicKey.Algorithm.GetSignatureAlgorithm(digestAlgorithm);

            var privateKey = PrivateKey.GetInstance(key);
            var sigProv = privateKey.GetSignatureCsp(digestAlgorithm);

            var csrGen = new CsrGenerator
            {
                PublicKey = publicKey
            };
            var csrPrecomputedSignatureToSign = csrGen.GetToSignBytes();
            var csrPrecomputedSignature = sigProv.SignData(csrPrecomputedSignatureToSign);

            csrGen.SetPrecomputedSignature(sigAlg, csrPrecomputedSignature, csrPrecomputedSignatureToSign);
            var csr = csrGen.Generate(true);

            // Despite its name, validityEnd holds the start of validity: now minus five minutes.
            // The end is that value plus 100 years.
            var validityEnd = DateTimeOffset.Now - TimeSpan.FromMinutes(5);

            var generator = new RemotePKCertificateGenerator
            {
                IsSelfSigned = true,
                CertificateLevel = CertificateChainLevels.CACertificateLevel,
                SignatureAlgorithm = sigAlg,
                ValidityStart = validityEnd,
                ValidityEnd = validityEnd.AddYears(100),
                SubjectName = NameGenerator.GenerateWithCommonNameOnly($"Amplia key {name}", NameGeneratorTypePolicies.OnlyAscii),
                KeyUsage = KeyUsage.DigitalSignature,
                Csr = csr,
            };
            var precomputedSignatureToSign = generator.GenerateToSignData();
            var precomputedSignature = sigProv.SignData(precomputedSignatureToSign);

            return RemotePKCertificateGenerator.GenerateCertificate(generator.SignatureAlgorithm, precomputedSignatureToSign, precomputedSignature);
        }

        private string storeKey(AsymmetricAlgorithm key, PKCertificate cert)
        {
            // PersistKeySet keeps the private key after this process drops its objects.
            // MachineKeySet or UserKeySet follows the store location, and Exportable is added only
            // when ExportableKeys is set.
            X509KeyStorageFlags storageFlags = X509KeyStorageFlags.PersistKeySet;

            if (config.UseMachineStore)
                storageFlags |= X509KeyStorageFlags.MachineKeySet;
            else
                storageFlags |= X509KeyStorageFlags.UserKeySet;

            if (config.ExportableKeys)
                storageFlags |= X509KeyStorageFlags.Exportable;

            var x509Cert = X509CertificateLoader.LoadCertificate(cert.EncodedValue);

            X509Certificate2 certWithKey;
            // Only RSA and ECDsa keys can be attached; any other AsymmetricAlgorithm throws.
            if (key is RSA rsa)
            {
                certWithKey = x509Cert.CopyWithPrivateKey(rsa);
            }
            else if (key is ECDsa ecdsa)
            {
                certWithKey = x509Cert.CopyWithPrivateKey(ecdsa);
            }
            else
            {
                throw new NotSupportedException("Key type not supported: " + key.GetType().FullName);
            }

            // Round-trips through a PFX with an empty password so that the key is imported again
            // under storageFlags, which makes it persisted instead of held only in memory.
            var pfxCert = X509CertificateLoader.LoadPkcs12(certWithKey.Export(X509ContentType.Pfx), "", storageFlags);

            // This constructor opens the store read-write; the finally block closes it even if Add
            // throws.
            var certStore = new X509Store(StoreName.My, StoreLocation, OpenFlags.ReadWrite);
            try
            {
                certStore.Add(pfxCert);
            }
            finally
            {
                certStore.Close();
            }

            // The thumbprint is the hex SHA-1 hash of the certificate and becomes
            // NativeKeyParameters.CertThumb.
            return pfxCert.Thumbprint;
        }

        private X509Certificate2 getCertificate(NativeKeyParameters keyParams)
        {
            var store = new X509Store(StoreName.My, StoreLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // validOnly is false, so a self-signed certificate that does not chain to a
                // trusted root is still found.
                var certs = store.Certificates.Find(X509FindType.FindByThumbprint, keyParams.CertThumb, false);
                // Zero matches throws KeyStoreKeyNotFoundException; when there are several
                // matches, the first one is used.
                if (certs.Count == 0)
                    throw new KeyStoreKeyNotFoundException($"No certificate was found with thumbprint {keyParams.CertThumb} on {StoreLocation}", KeyStoreName, keyParams);

                return certs[0];
            }
            finally
            {
                store.Close();
            }
        }
    }
}
