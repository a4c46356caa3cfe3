using System;

namespace Melsano.Pki {

	/// <summary>
	/// DO NOT USE THIS CLASS (it is only public because of limitations of the .NET Framework and is not guaranteed to exist in future versions)
	/// </summary>
	[Obsolete("Do not use this class (it is only public because of limitations of the .NET Framework and is not guaranteed to exist in future versions)")]
	public class PkiRsaPkcs1MD5SignatureDescription : PkiRsaPkcs1SignatureDescription {
		/// <summary>
		/// Fixes the digest to MD5. All other behaviour comes from the base PKCS#1 signature
		/// description.
		/// </summary>
		public PkiRsaPkcs1MD5SignatureDescription()
			: base(Melsano.Pki.DigestAlgorithm.MD5) {
		}
	}

}
