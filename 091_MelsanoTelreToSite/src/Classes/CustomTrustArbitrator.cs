/*
 * Wraps an existing trust arbitrator so that root-trust decisions are delegated to it unchanged,
 * while the certificate store it exposes also includes a store supplied by the caller.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using System;
using System.Web;

namespace Melsano.TelreTo.Site.Classes
{
    public class CustomTrustArbitrator : ITrustArbitrator
    {
        private ICertificateStore certStore;
        private ITrustArbitrator trustArbitrator;

        public CustomTrustArbitrator(ITrustArbitrator trustArbitrator, ICertificateStore certStore)
        {
            this.trustArbitrator = trustArbitrator;

            // When the inner arbitrator has its own store, both are combined through
            // LinkedCertificateStore with the inner store given first. Otherwise the supplied
            // store is used alone.
            var knownCertificates = trustArbitrator.GetCertificateStore();
            if (knownCertificates == null)
            {
                this.certStore = certStore;
            }
            else
            {
                this.certStore = new LinkedCertificateStore(knownCertificates, certStore);
            }
        }

        public ICertificateStore GetCertificateStore()
        {
            return this.certStore;
        }

        /// <summary>
        /// Trust is decided only by the wrapped arbitrator; the extra store affects nothing but
        /// what GetCertificateStore returns.
        /// </summary>
        public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr)
        {
            return trustArbitrator.IsRootTrusted(root, dateReference, out vr);
        }
    }
}
