using System;

namespace Melsano.Pki {
	/// <summary>
	/// A grace period catalog that gives the same grace period for every certificate.
	/// </summary>
	public class StaticGracePeriodCatalog : IGracePeriodCatalog {
		private readonly TimeSpan gracePeriod;

		public StaticGracePeriodCatalog(TimeSpan gracePeriod) {
			this.gracePeriod = gracePeriod;
		}

		public TimeSpan GetGracePeriod(Certificate targetCertificate) {
			return gracePeriod;
		}
	}
}
