using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Stores;

namespace Melsano.Pki {
	/// <summary>
	/// A trust arbitrator that trusts a fixed set of root certificates: a root is trusted when its
	/// encoding equals one of them.
	/// </summary>
	public class TrustedRoots : ITrustArbitrator {

		private readonly List<PKCertificate> roots;

		public TrustedRoots(params PKCertificate[] roots) : this((IEnumerable<PKCertificate>)roots) {
		}

		public TrustedRoots(IEnumerable<PKCertificate> roots) {
			this.roots = new List<PKCertificate>(roots);
		}

		public List<PKCertificate> Roots {
			get { return new List<PKCertificate>(roots); }
		}

		public void Add(PKCertificate root) {
			roots.Add(root);
		}

		public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr) {
			vr = new ValidationResults();
			if (roots.Any(r => r.EncodedValue.SequenceEqual(root.EncodedValue))) {
				vr.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, "Root {0} is one of the trusted roots", root.SubjectDisplayName));
				return true;
			}
			vr.AddError(new ValidationItem(ValidationItemTypes.CertificateChainRootNotTrusted, "Root {0} is not one of the trusted roots", root.SubjectDisplayName));
			return false;
		}

		public ICertificateStore GetCertificateStore() {
			return new MemoryCertificateStore(roots);
		}
	}

	/// <summary>
	/// The standard trust arbitrators.
	/// </summary>
	public static class TrustArbitrators {

		private static readonly Lazy<ITrustArbitrator> windows = new Lazy<ITrustArbitrator>(() => new TrustedRoots(loadSystemRoots()));
		private static readonly Lazy<ITrustArbitrator> pkiBrazil = new Lazy<ITrustArbitrator>(() => new TrustedRoots(
			CoreCertificateStore.GetIcpBrasilRootV1(), CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5(),
			CoreCertificateStore.GetIcpBrasilRootV10(), CoreCertificateStore.GetIcpBrasilRootV12()));

		/// <summary>
		/// The roots the operating system trusts (its "Root" certificate store).
		/// </summary>
		public static ITrustArbitrator Windows => windows.Value;

		/// <summary>
		/// The ICP-Brasil roots.
		/// </summary>
		public static ITrustArbitrator PkiBrazil => pkiBrazil.Value;

		/// <summary>
		/// The Italian trusted list roots: no Italian root is in the library, so it trusts none
		/// (the roots come with the Italian TSL through Tsl stores).
		/// </summary>
		public static ITrustArbitrator PkiItaly { get; } = new TrustedRoots();

		/// <summary>
		/// The Peruvian roots: none is in the library, so it trusts none.
		/// </summary>
		public static ITrustArbitrator PkiPeru { get; } = new TrustedRoots();

		/// <summary>
		/// The GOV.BR root.
		/// </summary>
		public static ITrustArbitrator GovBR => govBR.Value;

		private static readonly Lazy<ITrustArbitrator> govBR = new Lazy<ITrustArbitrator>(() => new TrustedRoots(CoreCertificateStore.Instance.GovBRRoot));

		private static IEnumerable<PKCertificate> loadSystemRoots() {
			var result = new List<PKCertificate>();
			using (var store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine)) {
				store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
				foreach (var cert in store.Certificates) {
					try {
						result.Add(PKCertificate.Decode(cert.RawData));
					} catch (Exception ex) {
						Logger.Warning(ex, "Could not decode a system root certificate");
					}
				}
			}
			return result;
		}
	}
}
