using System.Collections.Generic;
using System.Numerics;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// Represents a certificate store implemented in memory.
    /// </summary>
    public class MemoryCertificateStore : ICertificateStore
    {
        /// <summary>
        /// Reads use Find and FindAll without a lock, while Add and AddRange lock the list.
        /// </summary>
        internal List<PKCertificate> certificates { get; private set; }

        public MemoryCertificateStore()
        {
            certificates = new List<PKCertificate>();
        }


        public MemoryCertificateStore(IEnumerable<PKCertificate> certificates)
            :this()
        {
            // Duplicates are not removed; Find returns the first match in insertion order.
            this.certificates.AddRange(certificates);
        }


        /// <summary>
        /// Adds a certificate to the memory store
        /// </summary>
        public void Add(PKCertificate certificate)
        {
            lock(certificates)
            {
                certificates.Add(certificate);
            }
        }


        /// <summary>
        /// Adds a list of certificates to the memory store.
        /// </summary>
        public void AddRange(IEnumerable<PKCertificate> certificates)
        {
            lock(this.certificates)
            {
                this.certificates.AddRange(certificates);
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
            // Returns the first certificate in insertion order that matches, or null.
            return certificates.Find(new CertificateSelectorByIssuerAndSerialNumber(issuerName, serialNumber).Predicate);
        }


        /// <summary>
        /// Gets the certificate with the specified key identifier.
        /// </summary>
        /// <param name="keyIdentifier">the key identifier</param>
        /// <returns>the certificate if found, null otherwise</returns>
        public PKCertificate GetCertificate(byte[] keyIdentifier)
        {
            return certificates.Find(new CertificateSelectorByKeyIdentifier(keyIdentifier).Predicate);
        }


        /// <summary>
        /// Searches for certificates with the specified subject name
        /// (the distinguished name of the certificate holder).
        /// </summary>
        /// <param name="subjectName">the subject name</param>
        public List<PKCertificate> GetCertificates(Name subjectName)
        {
            // Returns an empty list, never null, when nothing matches.
            return certificates.FindAll(new CertificateSelectorBySubjectName(subjectName).Predicate);
        }
    }
}
