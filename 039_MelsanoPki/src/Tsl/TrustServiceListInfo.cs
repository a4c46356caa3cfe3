/*
 * Represents a decoded trust service list. Its scheme information, providers, flattened services
 * and certificate store are each computed on first access and then reused. Subclasses supply the
 * raw parts through getSchemeInfo and getTrustServiceProviders. AllTspServices flattens the
 * providers' services, and a certificate store built from those services' certificates answers the
 * ICertificateStore lookups.
 */
using Melsano.Pki.Stores;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// A trust service status list, also usable as a certificate store of the certificates of its services.
	/// </summary>
	internal abstract class TrustServiceListInfo : ICertificateStore {

		/// <summary>
		/// Each cache is filled by its accessor below on first read, and is only assigned while it
		/// is not yet loaded.
		/// </summary>
		private LazyLoadedValue<MemoryCertificateStore> _certificateStore;
		private LazyLoadedValue<SchemeInformation> _schemeInfo;
		private LazyLoadedValue<List<TrustServiceProvider>> _trustServiceProviders;
		private LazyLoadedValue<List<TspService>> _allTspServices;

		public abstract PKCertificate SigningCertificate { get; protected set; }

		internal abstract byte[] GetEncoded();

		public abstract ValidationResults Validate(CertificateValidationOptions opts);

		protected abstract SchemeInformation getSchemeInfo();

		protected abstract List<TrustServiceProvider> getTrustServiceProviders();

		private MemoryCertificateStore getCertificateStore() {
			if (!_certificateStore.IsLoaded) {
				// Services without a certificate, and null entries, are left out of the store.
				_certificateStore.Value = new MemoryCertificateStore(AllTspServices.Where(s => s?.Certificate != null).Select(s => s.Certificate));
			}
			return _certificateStore.Value;
		}

		public SchemeInformation SchemeInfo {
			get {
				if (!_schemeInfo.IsLoaded) {
					_schemeInfo.Value = getSchemeInfo();
				}
				return _schemeInfo.Value;
			}
		}

		public List<TrustServiceProvider> TrustServiceProviders {
			get {
				if (!_trustServiceProviders.IsLoaded) {
					_trustServiceProviders.Value = getTrustServiceProviders();
				}
				return _trustServiceProviders.Value;
			}
		}

		internal List<TspService> AllTspServices {
			get {
				if (!_allTspServices.IsLoaded) {
					// Reading this loads TrustServiceProviders as well; the result keeps provider
					// order, then each provider's own service order.
					_allTspServices.Value = TrustServiceProviders.SelectMany(p => p.TspServices).ToList();
				}
				return _allTspServices.Value;
			}
		}

		/// <summary>
		/// Finds the service of this TSL whose certificate is the given certificate, preferring services whose
		/// name, subject key identifier or subject name match the certificate.
		/// </summary>
		public TspService CheckCertificate(PKCertificate certificate) {
			// Common name and organizational unit are split on commas without trimming, so a
			// common name "AC X, v5" yields "AC X" and " v5".
			var names = new List<string>();
			names.AddRange(certificate.SubjectName.CommonName == null ? new List<string>() : certificate.SubjectName.CommonName.Split(',').ToList());
			names.AddRange(certificate.SubjectName.OrganizationUnit == null ? new List<string>() : certificate.SubjectName.OrganizationUnit.Split(',').ToList());

			foreach (var service in AllTspServices) {
				// A service becomes a candidate if its first name contains a piece, if the key
				// identifiers match byte by byte, or if the subject names are equivalent. It is
				// returned only when it also holds this certificate.
				if (names.Any(n => service.Name.First().Value.Contains(n))
					|| (service.SubjectKeyIdentifier != null && certificate.SubjectKeyIdentifier != null && InternalUtil.ByteArraySequenceEqual(service.SubjectKeyIdentifier, certificate.SubjectKeyIdentifier))
					|| (service.SubjectName != null && service.SubjectName.IsEquivalent(certificate.SubjectName))) {

					if (service.Certificate?.Equals(certificate) ?? false) {
						return service;
					}
				}
			}

			// Fallback search by certificate equality alone, returning null if no service matches;
			// the cues above only decide which service wins when several hold the certificate.
			return AllTspServices.FirstOrDefault(s => s.Certificate?.Equals(certificate) ?? false);
		}

		public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber) {
			return getCertificateStore().GetCertificate(issuerName, serialNumber);
		}

		public PKCertificate GetCertificate(byte[] subjectKeyIdentifier) {
			return getCertificateStore().GetCertificate(subjectKeyIdentifier);
		}

		public List<PKCertificate> GetCertificates(Name subjectName) {
			return getCertificateStore().GetCertificates(subjectName);
		}
	}
}
