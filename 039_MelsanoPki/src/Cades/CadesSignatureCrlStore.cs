using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Cades {
    /// <summary>
    /// ICrlStore implementation, used in validation, that searches for CRLs in a CadesSignature and the available Signers.
    /// </summary>
    internal class CadesSignatureCrlStore : ICrlStore {

        CadesSignature Signature { get { return _signature; } }
        private CadesSignature _signature;

        private IReferencedCrlStore _fallbackStore;

        List<CadesSignerInfoCrlStore> SignerStores { get { return _signerStores; } }
        private List<CadesSignerInfoCrlStore> _signerStores;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="signature">The CAdES signature</param>
        /// <param name="fallbackStore">External store used when the signature does not directly provide a CRL</param>
        public CadesSignatureCrlStore(CadesSignature signature) : this(signature, null) {
        }

        public CadesSignatureCrlStore(CadesSignature signature, IReferencedCrlStore fallbackStore) {
            _signature = signature;
            _fallbackStore = fallbackStore;
            // One store is built per signer when the object is created, so signers added to the
            // signature later are not searched.
            _signerStores = signature.Signers.ConvertAll(s => new CadesSignerInfoCrlStore(s, fallbackStore));
        }

        /// <summary>
        /// Returns a CRL that expires after the provided UTC DateTime.
        /// </summary>
        /// <param name="sourceUri">The URI indicating where to download the CRL if it is not found in the store.</param>
        /// <param name="issuerName">The name of the issuer</param>
        /// <param name="center">The base DateTime</param>
        /// <param name="since">The earliest CRL issuing time allowed</param>
        /// <param name="window">Tolerance interval</param>
        /// <returns>A CRL that fits in the interval [since, center+window] or null</returns>
        public Crl GetExpiringAfter(Uri sourceUri, Name issuerName, DateTimeOffset center, DateTimeOffset since, TimeSpan window) {

            //first try to find it directly in the CadesSignature
            var crl = Signature.Crls.FirstOrDefault(c => c.IssuerName.IsEquivalent(issuerName) && c.ThisUpdate < center && c.NextUpdate > since);

            if (crl != null) {
                return crl;
            }

            //search on the signers now
            foreach (var signerStore in SignerStores) {
                try {
                    crl = signerStore.GetExpiringAfter(sourceUri, issuerName, center, since, window);
                    if (crl != null) {
                        return crl;
                    }
                } catch {
                    Logger.Warning("exception while calling signer's {0}, trying next from signature. ");
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a CRL that was issued before the provided UTC DateTime and after a specified tolerance interval.
        /// </summary>
        /// <param name="sourceUri">The URI indicating where to download the CRL if it is not found in the store.</param>
        /// <param name="issuerName">The name of the issuer</param>
        /// <param name="center">The base DateTime</param>
        /// <param name="since">The earliest CRL issuing time allowed</param>
        /// <param name="window">Tolerance interval</param>
        /// <returns>A CRL that fits in the interval [since, center] or null</returns>
        public Crl GetIssuedAfter(Uri sourceUri, Name issuerName, DateTimeOffset center, DateTimeOffset since, TimeSpan window) {

            //first try to find it directly in the CadesSignature
            var crl = Signature.Crls.FirstOrDefault(c => c.IssuerName.IsEquivalent(issuerName) && c.ThisUpdate < center && c.ThisUpdate > since);

            if (crl != null) {
                return crl;
            }

            //search on the signers now
            foreach (var signerStore in SignerStores) {
                try {
                    crl = signerStore.GetIssuedAfter(sourceUri, issuerName, center, since, window);
                    if (crl != null) {
                        return crl;
                    }
                } catch {
                    Logger.Warning("exception while calling signer's {0}, trying next from signature. ");
                }
            }
            return null;
        }
    }
}
