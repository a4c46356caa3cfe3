using System.Collections.Generic;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// The information of a trust service provider.
	/// </summary>
	internal abstract class TspInformation {

		/// <summary>
		/// Provider names, possibly in several languages.
		/// </summary>
		public abstract List<MlName> Name { get; protected set; }
	}
}
