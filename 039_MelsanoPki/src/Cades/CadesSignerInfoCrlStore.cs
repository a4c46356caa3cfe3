using Org.BouncyCastle.Asn1.X509;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Cades {

    /// <summary>
    /// A CRL store for CAdES.
    /// </summary>
    internal class CadesSignerInfoCrlStore : ICrlStore {

        /// <summary>
        /// The associated signer.
        /// </summary>
        CadesSignerInfo signerInfo;

        /// <summary>
        /// The referenced CRL store.
        /// </summary>
        IReferencedCrlStore referencedCrlStore;

        /// <summary>
        /// The referenced CRLs.
        /// </summary>
        List<Crl> _referencedCrls;

        /// <summary>
        /// Whether to exclude CRL Values and only check referenced CRLs.
        /// </summary>
        bool excludeInvalidCrlValues;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="signerInfo">The associated signer.</param>
        /// <param name="referencedCrlStore">The referenced CRL store.</param>
        /// <param name="excludeInvalidCrlValues">Whether to exclude CRL Values and only check referenced CRLs.</param>
        public CadesSignerInfoCrlStore(CadesSignerInfo signerInfo, IReferencedCrlStore referencedCrlStore, bool excludeInvalidCrlValues = false) {
            this.signerInfo = signerInfo;
            this.referencedCrlStore = referencedCrlStore;
            this.excludeInvalidCrlValues = excludeInvalidCrlValues;
        }

        /// <summary>
        /// Gets a CRL by key.
        /// </summary>
        /// <param name="crlIssuerName">Certificate issuer name.</param>
        /// <param name="thisUpdate">This Update value.</param>
        /// <param name="nextUpdate">Next Update value.</param>
        /// <returns>The CRL, or null if not available.</returns>
        public Crl GetExpiringAfter(Uri uri, Name crlIssuerName, DateTimeOffset thisUpdate, DateTimeOffset nextUpdate, TimeSpan expireBeforeExpiry) {
            Crl crl = null;

            // first, try to get the CRL from SignerInfo CRL Values
            if (!excludeInvalidCrlValues) {
                // Embedded CRL values are preferred over referenced ones. Both comparisons are
                // strict, so a CRL whose ThisUpdate or NextUpdate equals the bound does not match.
                // The uri and expireBeforeExpiry arguments take no part in matching.
                crl = signerInfo.RevocationValues.Crls.FirstOrDefault(u => u.IssuerName.IsEquivalent(crlIssuerName) && u.ThisUpdate < thisUpdate && u.NextUpdate > nextUpdate);
                if (crl != null) {
                    return crl;
                }
            }

            // fetch referenced CRLs
            fetchReferencedCrls();

            // second, try to get the CRL from referenced CRLs
            crl = _referencedCrls.FirstOrDefault(u => u.IssuerName.IsEquivalent(crlIssuerName) && u.ThisUpdate < thisUpdate && u.NextUpdate > nextUpdate);
            if (crl != null) {
                return crl;
            }

            // we couldn't find it
            return null;
        }

        public Crl GetIssuedAfter(Uri uri, Name crlIssuerName, DateTimeOffset thisUpdateBefore, DateTimeOffset thisUpdateAfter, TimeSpan expireBeforeExpiry) {
            Crl crl = null;

            if (!excludeInvalidCrlValues) {
                // The same order applies here: embedded values first, then references. ThisUpdate
                // must lie strictly between thisUpdateAfter and thisUpdateBefore.
                crl = signerInfo.RevocationValues.Crls.FirstOrDefault(u => u.IssuerName.IsEquivalent(crlIssuerName) && u.ThisUpdate < thisUpdateBefore && u.ThisUpdate > thisUpdateAfter);
                if (crl != null) {
                    return crl;
                }
            }

            // fetch referenced CRLs
            fetchReferencedCrls();

            // second, try to get the CRL from referenced CRLs
            crl = _referencedCrls.FirstOrDefault(u => u.IssuerName.IsEquivalent(crlIssuerName) && u.ThisUpdate < thisUpdateBefore && u.ThisUpdate > thisUpdateAfter);
            if (crl != null) {
                return crl;
            }

            // we couldn't find it
            return null;
        }

        /// <summary>
        /// Fetches the referenced CRLs.
        /// </summary>
        void fetchReferencedCrls() {
            // check if the referenced CRLs are already loaded
            if (_referencedCrls != null) {
                // Once built, the list is never rebuilt, so later changes to the signer's
                // attributes are not seen by this store.
                return;
            }

            // create an empty list of referenced CRLs
            _referencedCrls = new List<Crl>();

            // For each reference, the external store and the embedded values are both searched, so
            // one reference can add the same CRL twice. Only the first match is used by the
            // callers, so duplicates change nothing.
            foreach (var crlRef in signerInfo.CompleteRevocationRefs.CrlReferences) {

                // try to search in store first
                if (referencedCrlStore != null) {
                    // A failing store lookup is logged and skipped, so the embedded values are
                    // still searched for that reference.
                    try {
                        // try to find with the reference store
                        var refCrl = referencedCrlStore.GetCrl(crlRef.HashAlgorithm, crlRef.HashValue);
                        if (refCrl != null) {
                            _referencedCrls.Add(refCrl);
                        }
                    } catch {
                        // error getting referenced crl
                        Logger.Warning(t.A(1625978354));
                    }
                }

                // now look in SignerInfo store, match hash
                foreach (var crl in signerInfo.RevocationValues.Crls) {
                    var hashAlgorithm = crlRef.HashAlgorithm;
                    // Matches on the hash of the exact encoded CRL bytes, using the algorithm
                    // named in the reference.
                    if (K.ByteArraySequenceEqual(hashAlgorithm.ComputeHash(crl.EncodedValue), crlRef.HashValue)) {
                        _referencedCrls.Add(crl);
                        // Stops at the first embedded CRL whose hash matches, so later identical
                        // copies are not added.
                        break;
                    }
                }
            }
        }
    }
}
