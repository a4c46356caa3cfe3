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
        /// A CSR for a generated key pair, signed with its key (SHA-256 with RSA).
        /// </summary>
        public static Csr GenerateCsr(MobileKeyPair keyPair) => Util.GenerateCsr(keyPair);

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
