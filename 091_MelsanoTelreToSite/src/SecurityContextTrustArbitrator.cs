/*
 * Wraps another trust arbitrator and forwards both the certificate store lookup and the root trust
 * check to it unchanged, while carrying a SecurityContext alongside for callers to read.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Site.Entities;
using System;

namespace Melsano.TelreTo.Site {
	public class SecurityContextTrustArbitrator : ITrustArbitrator {

		/// <summary>
		/// Neither forwarded call reads this context; it is only exposed on the wrapper.
		/// </summary>
		public SecurityContext Context { get; }

		private readonly ITrustArbitrator underlyingArbitrator;

		public SecurityContextTrustArbitrator(SecurityContext context, ITrustArbitrator underlyingArbitrator) {
			this.Context = context;
			this.underlyingArbitrator = underlyingArbitrator;
		}


		public ICertificateStore GetCertificateStore() {
			return this.underlyingArbitrator.GetCertificateStore();
		}

		public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr) {
			return this.underlyingArbitrator.IsRootTrusted(root, dateReference, out vr);
		}

	}
}
