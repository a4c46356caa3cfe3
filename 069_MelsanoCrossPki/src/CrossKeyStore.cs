using System;
using System.Threading;
using Melsano.CrossPki.Abstractions;
using Melsano.Pki;

namespace Melsano.CrossPki
{
    /// <summary>
    /// Cross plug-in entry of the key store. The Android build makes its own implementation
    /// (CrossKeyStoreImplementation); elsewhere the platform host hands one in through Current.
    /// </summary>
    public static class CrossKeyStore
    {
        static Lazy<ICrossKeyStore> implementation = new Lazy<ICrossKeyStore>(() => CreateCrossKeyStore(), LazyThreadSafetyMode.PublicationOnly);

        public static ICrossKeyStore Current
        {
            get
            {
                var ret = implementation.Value;
                if (ret == null)
                {
                    throw CrossCertificateStore.NotImplementedInReferenceAssembly();
                }
                return ret;
            }
            set
            {
                implementation = new Lazy<ICrossKeyStore>(() => value);
            }
        }

        /// <summary>
        /// A CSR for a generated key pair, signed with its key (SHA-256 with RSA). The same steps as
        /// Util.GenerateCsr, whose file stays out of this build (its AppInfo reads Android).
        /// </summary>
        public static Csr GenerateCsr(MobileKeyPair keyPair)
        {
            if (!(keyPair.PublicKey is RSAPublicKey rsa))
            {
                throw new NotSupportedException(string.Format("Public key algorithm not supported: {0}", keyPair.PublicKey));
            }
            var generator = new CsrGenerator();
            generator.SetPublicKeyParameters(rsa.RSAParameters);
            var toSign = generator.GetToSignBytes();
            var signature = keyPair.PrivateKey.GetSignatureCsp(DigestAlgorithm.SHA256).SignData(toSign);
            generator = new CsrGenerator();
            generator.SetPrecomputedSignature(SignatureAlgorithm.SHA256WithRSA, signature, toSign);
            return generator.GenerateCsr(true);
        }

        static ICrossKeyStore CreateCrossKeyStore()
        {
#if __ANDROID__
            return new CrossKeyStoreImplementation();
#else
            return null;
#endif
        }
    }
}
