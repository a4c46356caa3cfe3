/*
 * Implements a trust arbitrator over two fixed certificate sets: a root is trusted only if it is
 * in the roots set, and both sets are copied into a new in-memory store on each request.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.TrustArbitrator.Pki
{
    internal class TrustedRootsAndIntermediateCAs : ITrustArbitrator
    {
        private readonly IEnumerable<PKCertificate> trustedRoots;
        private readonly IEnumerable<PKCertificate> intermediateCAs;

        public TrustedRootsAndIntermediateCAs(IEnumerable<PKCertificate> trustedRoots, IEnumerable<PKCertificate> intermediateCAs)
        {
            this.trustedRoots = trustedRoots;
            this.intermediateCAs = intermediateCAs;
        }

        public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr)
        {
            vr = null;
            // Trust is plain membership by Equals; the date reference is ignored and no validation
            // results are produced.
            return trustedRoots.Any(c => c.Equals(root));
        }

        public ICertificateStore GetCertificateStore()
        {
            var store = new MemoryCertificateStore();
            store.AddRange(this.trustedRoots);
            store.AddRange(this.intermediateCAs);
            return store;
        }
    }
}
