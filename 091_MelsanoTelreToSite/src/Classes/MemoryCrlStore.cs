/*
 * In-memory ICrlStore over a list. Lookups ignore the URI and the timeout, and return the first
 * CRL in insertion order from an equivalent issuer that satisfies strict date bounds.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.TelreTo.Site.Classes {

    public class MemoryCrlStore : ICrlStore {

        private List<Crl> crls;

        public MemoryCrlStore(IEnumerable<Crl> crls) {
            // Copied into a private list, so later Add calls do not change the caller's sequence.
            this.crls = crls.ToList();
        }

        public void Add(Crl crl) {
            crls.Add(crl);
        }

        public void AddRange(IEnumerable<Crl> crls) {
            this.crls.AddRange(crls);
        }

        public Crl GetExpiringAfter(Uri uri, Name issuer, DateTimeOffset issuedBefore, DateTimeOffset expiringAfter, TimeSpan timeout) {
            // Needs ThisUpdate strictly before issuedBefore and NextUpdate strictly after
            // expiringAfter; a CRL that is still valid at exactly that instant is skipped.
            return crls.FirstOrDefault(c => c.IssuerName.IsEquivalent(issuer) && c.ThisUpdate < issuedBefore && expiringAfter < c.NextUpdate);
        }

        public Crl GetIssuedAfter(Uri uri, Name issuer, DateTimeOffset issuedBefore, DateTimeOffset issuedAfter, TimeSpan timeout) {
            // Accepts only CRLs whose ThisUpdate lies strictly between issuedAfter and
            // issuedBefore.
            return crls.FirstOrDefault(c => c.IssuerName.IsEquivalent(issuer) && c.ThisUpdate < issuedBefore && issuedAfter < c.ThisUpdate);
        }
    }
}
