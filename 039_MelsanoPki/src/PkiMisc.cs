using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace Melsano.Pki {
	/// <summary>
	/// RSA/SHA-1 signature description for use into XMLDSign.
	/// </summary>
	/// <remarks>
	/// <para style="color: orange; font-weight: bold; font-size: medium;">WARNING: DO NOT USE THIS CLASS. IT IS ONLY PUBLIC BECAUSE OF DOTNET FRAMEWORK LIMITATIONS.</para>
	/// </remarks>
	[Obsolete("Do not use this class (it is only public because of limitations of the .NET Framework and is not guaranteed to exist in future versions)")]
	public class PkiRsaPkcs1Sha1SignatureDescription : PkiRsaPkcs1SignatureDescription {
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public PkiRsaPkcs1Sha1SignatureDescription() : base(Melsano.Pki.DigestAlgorithm.SHA1) {}
	}


	/// <summary>
	/// RSA/SHA-256 signature description for use into XMLDSign.
	/// </summary>
	/// <remarks>
	/// <para style="color: orange; font-weight: bold; font-size: medium;">WARNING: DO NOT USE THIS CLASS. IT IS ONLY PUBLIC BECAUSE OF DOTNET FRAMEWORK LIMITATIONS.</para>
	/// </remarks>
	[Obsolete("Do not use this class (it is only public because of limitations of the .NET Framework and is not guaranteed to exist in future versions)")]
	public class PkiRsaPkcs1Sha256SignatureDescription : PkiRsaPkcs1SignatureDescription {
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public PkiRsaPkcs1Sha256SignatureDescription() : base(Melsano.Pki.DigestAlgorithm.SHA256) {}
	}


	/// <summary>
	/// RSA/SHA-384 signature description for use into XMLDSign.
	/// </summary>
	/// <remarks>
	/// <para style="color: orange; font-weight: bold; font-size: medium;">WARNING: DO NOT USE THIS CLASS. IT IS ONLY PUBLIC BECAUSE OF DOTNET FRAMEWORK LIMITATIONS.</para>
	/// </remarks>
	[Obsolete("Do not use this class (it is only public because of limitations of the .NET Framework and is not guaranteed to exist in future versions)")]
	public class PkiRsaPkcs1Sha384SignatureDescription : PkiRsaPkcs1SignatureDescription {
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public PkiRsaPkcs1Sha384SignatureDescription() : base(Melsano.Pki.DigestAlgorithm.SHA384) {}
	}


	/// <summary>
	/// RSA/SHA-512 signature description for use into XMLDSign.
	/// </summary>
	/// <remarks>
	/// <para style="color: orange; font-weight: bold; font-size: medium;">WARNING: DO NOT USE THIS CLASS. IT IS ONLY PUBLIC BECAUSE OF DOTNET FRAMEWORK LIMITATIONS.</para>
	/// </remarks>
	[Obsolete("Do not use this class (it is only public because of limitations of the .NET Framework and is not guaranteed to exist in future versions)")]
	public class PkiRsaPkcs1Sha512SignatureDescription : PkiRsaPkcs1SignatureDescription {
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public PkiRsaPkcs1Sha512SignatureDescription() : base(Melsano.Pki.DigestAlgorithm.SHA512) {}
	}

}
