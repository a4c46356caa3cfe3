using Melsano.Pki;
using Melsano.Pki.Stores;

namespace Melsano.WebPkiCore
{
#if _NET8
    internal class TrustedPkcs7Arbitrator : ITrustArbitrator
    {
        private readonly TrustedRoots trustedRoots;
        private readonly MemoryCertificateStore memoryStore;

        public TrustedPkcs7Arbitrator(Pkcs7CertificateStore store)
        {
            trustedRoots = new TrustedRoots(store.Certificates.FindAll(c => c.IsSelfSigned));
            memoryStore = new MemoryCertificateStore(store.Certificates);
        }

        public ICertificateStore GetCertificateStore()
        {
            return memoryStore;
        }

        public bool IsRootTrusted(PKCertificate root, System.DateTimeOffset? dateReference, out ValidationResults vr)
        {
            return trustedRoots.IsRootTrusted(root, dateReference, out vr);
        }
    }
#endif
}
