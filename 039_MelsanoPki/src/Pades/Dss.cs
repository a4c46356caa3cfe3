using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Represents a ETSI EN 319 142 Document Security Store (DSS) dictionary.
	/// See: https://www.etsi.org/deliver/etsi_en/319100_319199/31914201/01.03.00_20/en_31914201v010300a.pdf
	/// </summary>
	public class Dss : ICertificateStore, ICrlStore {
		/// <summary>
		/// Built once from the certificates given to the constructor, so later lookups search that
		/// snapshot rather than re-reading Certificates.
		/// </summary>
		MemoryCertificateStore memoryCertificateStore;

		internal MemoryCertificateStore certStore {
			get { return memoryCertificateStore; }
			private set { memoryCertificateStore = value; }
		}

		/// <summary>
		/// Gets an enumeration of certificates that comprise the DSS dictionary.
		/// </summary>
		public IEnumerable<PKCertificate> Certificates { get; private set; }
	
		/// <summary>
		/// Gets an enumeration of CRLs that comprise the DSS dictionary.
		/// </summary>
		public IEnumerable<Crl> Crls { get; private set; }

		/// <summary>
		/// Gets an enumeration of OCSPs that comprise the DSS dictionary.
		/// </summary>
		public IEnumerable<Ocsp> Ocsps { get; private set; }


		/// <summary>
		/// Constructs a DSS.
		/// </summary>
		/// <param name="certificates">The certificates.</param>
		/// <param name="trustedCrls">The CRLs.</param>
		public Dss(IEnumerable<PKCertificate> certificates, IEnumerable<Crl> trustedCrls)
			: this(certificates, trustedCrls, new List<Ocsp>()) {
		}

		/// <summary>
		/// Constructs a DSS.
		/// </summary>
		/// <param name="certificates">The certificates.</param>
		/// <param name="trustedCrls">The CRLs.</param>
		/// <param name="trustedOcsps">The OCSPs.</param>
		public Dss(IEnumerable<PKCertificate> certificates, IEnumerable<Crl> trustedCrls, IEnumerable<Ocsp> trustedOcsps) {
			// The lookups by issuer and serial, key identifier or subject all go through this
			// store, while Certificates keeps the sequence exactly as passed in.
			this.certStore = new MemoryCertificateStore(certificates);
			this.Certificates = certificates;
			this.Crls = trustedCrls;
			this.Ocsps = trustedOcsps;
		}

		/// <summary>
		/// Gets an OCSP store from the OCSPs contained in this DSS.
		/// </summary>
		/// <returns>An OCSP store that comprises the OCSPs that this DSS contains.</returns>
		internal IOcspStore GetOcspStore() {
			// A new store is built on each call, so it reflects whatever the Ocsps sequence yields
			// at that moment.
			return new MemoryOcspStore(Ocsps);
		}

		/// <summary>
		/// Gets a certificate by its serial number, and the issuer's name.
		/// </summary>
		/// <param name="issuerName">The name of the certificate's issuer.</param>
		/// <param name="serialNumber">The certificate's serial number.</param>
		/// <returns>The certificate found, or <c>null</c> if no certificate was found.</returns>
		public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber) {
			return certStore.GetCertificate(issuerName, serialNumber);
		}

		/// <summary>
		/// Gets a certificate by its subject key identifier.
		/// </summary>
		/// <param name="keyIdentifier">The subject key identifier to search.</param>
		/// <returns>The certificate found, or <c>null</c> if no certificate was found.</returns>
		public PKCertificate GetCertificate(byte[] keyIdentifier) {
			return certStore.GetCertificate(keyIdentifier);
		}

		/// <summary>
		/// Gets all certificates for the subject name.
		/// </summary>
		/// <param name="subjectName">The certificate subject name.</param>
		/// <returns>The certificates found, or an empty list if no certificate was found.</returns>
		public List<PKCertificate> GetCertificates(Name subjectName) {
			return certStore.GetCertificates(subjectName);
		}


		#region ICrlStore

		/// <summary>
		/// Gets a single CRL for an authority from the CRLs contained in this DSS.
		/// </summary>
		/// <param name="uri">The location of the CRL. Not used by this store.</param>
		/// <param name="issuer">The authority name.</param>
		/// <param name="issuedBefore">Only considers CRLs issued before this date and time.</param>
		/// <param name="expiringAfter">Only considers CRLs expiring after this date and time.</param>
		/// <param name="timeout">The timeout for this request. Not used by this store.</param>
		/// <returns>The CRL, or <c>null</c> if no CRL was found.</returns>
		public Crl GetExpiringAfter(Uri uri, Name issuer, DateTimeOffset issuedBefore, DateTimeOffset expiringAfter, TimeSpan timeout) {
			// Returns the first match in enumeration order, not the newest CRL; if several
			// qualify, the order of the DSS decides which one is used. The uri and timeout are
			// ignored.
			foreach (var crl in Crls) {
				// Both time bounds are strict: a CRL whose ThisUpdate equals issuedBefore, or
				// whose NextUpdate equals expiringAfter, is skipped.
				if (crl.IssuerName.IsEquivalent(issuer)
					&&
					crl.ThisUpdate < issuedBefore
					&&
					crl.NextUpdate > expiringAfter) {
					return crl;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a single CRL for an authority from the CRLs contained in this DSS.
		/// </summary>
		/// <param name="uri">The location of the CRL. Not used by this store.</param>
		/// <param name="issuer">The authority name.</param>
		/// <param name="issuedBefore">Only considers CRLs issued before this date and time.</param>
		/// <param name="issuedAfter">Only considers CRLs issued after this date and time.</param>
		/// <param name="timeout">The timeout for this request. Not used by this store.</param>
		/// <returns>The CRL, or <c>null</c> if no CRL was found.</returns>
		public Crl GetIssuedAfter(Uri uri, Name issuer, DateTimeOffset issuedBefore, DateTimeOffset issuedAfter, TimeSpan timeout) {
			// Same first-match rule as GetExpiringAfter, but both bounds apply to ThisUpdate, so
			// only CRLs issued strictly inside the open interval (issuedAfter, issuedBefore)
			// qualify.
			foreach (var crl in Crls) {
				if (crl.IssuerName.IsEquivalent(issuer)
					&&
					crl.ThisUpdate < issuedBefore
					&&
					crl.ThisUpdate > issuedAfter) {
					return crl;
				}
			}
			return null;
		}

		#endregion
	}
}
