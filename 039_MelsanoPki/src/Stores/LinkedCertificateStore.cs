using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// Represents a certificate store that multiplexes multiple certificate stores.
    /// </summary>
    public class LinkedCertificateStore : ICertificateStore
    {
        // if an object implementing ICertificateStore throws exceptions, it will be ignored

        private IList<ICertificateStore> _stores;


        /// <summary>
        /// Instantiates a new empty linked certificate store.
        /// </summary>
        public LinkedCertificateStore()
        {
            // Stores are queried in the order they were added, so earlier stores take precedence.
            _stores = new List<ICertificateStore>();
        }


        /// <summary>
        /// Instantiates a new linked certificate store with an initial list of stores.
        /// </summary>
        /// <param name="stores">the initial list of stores</param>
        public LinkedCertificateStore(IEnumerable<ICertificateStore> stores)
            : this()
        {
            AddRange(stores);
        }


        /// <summary>
        /// Instantiates a new linked certificate store with an initial list of stores.
        /// </summary>
        /// <param name="stores">the initial list of stores</param>
        public LinkedCertificateStore(params ICertificateStore[] stores)
            : this()
        {
            AddRange(stores);
        }


        /// <summary>
        /// Adds a store to the linked store.
        /// </summary>
        /// <param name="store">a certificate store</param>
        public void Add(ICertificateStore store)
        {
            if (store == null) return;
            lock (_stores)
            {
                _stores.Add(store);
            }
        }


        /// <summary>
        /// Adds a list of stores to the linked store.
        /// </summary>
        /// <param name="stores">list of certificate stores</param>
        public void AddRange(IEnumerable<ICertificateStore> stores)
        {
            // This locks the caller's sequence, not _stores, so it does not serialize against Add.
            lock(stores)
            {
                foreach(var store in stores)
                {
                    // Null stores are skipped, as in Add.
                    if (store == null) continue;
                    _stores.Add(store);
                }
            }
        }


        /// <summary>
        /// Gets the certificate with the specified issuer name (the distinguished name
        /// of the certificate issuer) and serial number.
        /// </summary>
        /// <param name="issuerName">the issuer name</param>
        /// <param name="serialNumber">the serial number</param>
        /// <returns>the certificate if found, null otherwise</returns>
        public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber)
        {
            // Each store's result is checked again with the same selector, so a store that returns
            // a non-matching certificate is ignored and the search goes on.
            var predicate = new CertificateSelectorByIssuerAndSerialNumber(issuerName, serialNumber).Predicate;

            foreach (var store in _stores)
            {
                PKCertificate cert;
                try
                {
                    // A throwing store is logged and treated as a miss, so one failing store
                    // cannot stop the lookup.
                    cert = store.GetCertificate(issuerName, serialNumber);
                }
                catch
                {
                    Logger.Warning("Error retrieving certificate from store with issuerName: {0} and serial number: {1}", issuerName, serialNumber);
                    cert = null;
                }
                if (cert != null && predicate(cert))
                {
                    return cert;
                }
            }

            return null;
        }


        /// <summary>
        /// Gets the certificate with the specified key identifier.
        /// </summary>
        /// <param name="keyIdentifier">the key identifier</param>
        /// <returns>the certificate if found, null otherwise</returns>
        public PKCertificate GetCertificate(byte[] keyIdentifier)
        {
            // The key identifier is checked again against each store's result before it is
            // accepted.
            var predicate = new CertificateSelectorByKeyIdentifier(keyIdentifier).Predicate;

            foreach (var store in _stores)
            {
                PKCertificate cert;
                try
                {
                    cert = store.GetCertificate(keyIdentifier);
                }
                catch
                {
                    Logger.Warning("Error retrieving certificate from store with keyIdentifier: {0}", keyIdentifier);
                    cert = null;
                }
                if (cert != null && predicate(cert))
                {
                    return cert;
                }
            }

            return null;
        }


        /// <summary>
        /// Searches for certificates with the specified subject name
        /// (the distinguished name of the certificate holder).
        /// </summary>
        /// <param name="subjectName">the subject name</param>
        public List<PKCertificate> GetCertificates(Name subjectName)
        {
            // Unlike the single lookups, this collects matches from every store rather than
            // stopping at the first. Duplicates across stores are kept.
            var predicate = new CertificateSelectorBySubjectName(subjectName).Predicate;

            var certs = new List<PKCertificate>();
            foreach (var store in _stores)
            {
                List<PKCertificate> storeCerts;
                try
                {
                    storeCerts = store.GetCertificates(subjectName);
                }
                catch 
                {
                    Logger.Warning("Error retrieving certificates from store with subjectName: {0}", subjectName);
                    storeCerts = null;
                }
                // A store that threw or returned null adds nothing; the remaining stores are still
                // asked.
                if (storeCerts != null)
                {
                    foreach (var cert in storeCerts)
                    {
                        if (predicate(cert))
                        {
                            certs.Add(cert);
                        }
                    }
                }
            }

            return certs;
        }


        /// <summary>
        /// Reference comparison only: true only when the shared CoreCertificateStore instance
        /// itself was added.
        /// </summary>
        internal bool ContainsCore
        {
            get { return _stores.Any(x => x == CoreCertificateStore.Instance); }
        }
    }
}
