/*
 * Builds trust from a single PKCS#7 bundle: every self-signed certificate in it is accepted as a
 * trusted root, and all of its certificates form the store used to look up chain links.
 */
using System;
using Melsano.Pki;
using Melsano.Pki.Stores;

namespace Melsano.WebPKI.API
{
    internal class TrustedPkcs7Arbitrator : ITrustArbitrator
    {
        private readonly MemoryCertificateStore certificateStore;
        private readonly TrustedRoots trustedRoots;

        public TrustedPkcs7Arbitrator(Pkcs7CertificateStore pkcs7CertificateStore)
        {
            this.trustedRoots = new TrustedRoots(
                pkcs7CertificateStore.Certificates.FindAll(c => c.IsSelfSigned)
            );
            this.certificateStore = new
                MemoryCertificateStore(pkcs7CertificateStore.Certificates);
        }

        public ICertificateStore GetCertificateStore()
        {
            return this.certificateStore;
        }

        /// <summary>
        /// Delegates straight to the TrustedRoots built in the constructor; no other root list is
        /// consulted here.
        /// </summary>
        public bool IsRootTrusted(PKCertificate candidate_root, DateTimeOffset? time,
            out ValidationResults results)
        {
            return this.trustedRoots.IsRootTrusted(candidate_root, time, out results);
        }
    }
}
