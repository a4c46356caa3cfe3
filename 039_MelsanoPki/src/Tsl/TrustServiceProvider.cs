using System.Collections.Generic;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// A trust service provider listed in a TSL.
	/// </summary>
	internal abstract class TrustServiceProvider {

		/// <summary>
		/// One provider's identity and the services it offers.
		/// </summary>
		public abstract TspInformation TspInfo { get; protected set; }

		public abstract List<TspService> TspServices { get; protected set; }
	}
}
