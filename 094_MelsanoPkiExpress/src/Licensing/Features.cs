namespace Melsano.PkiExpress.Licensing
{
	/// <summary>
	/// Licensed feature.
	/// </summary>
	[global::System.Flags]
	internal enum Features
	{
		/// <summary>
		/// Certificate feature.
		/// </summary>
		Certificate = 1,

		/// <summary>
		/// CAdES signature feature.
		/// </summary>
		Cades = 3,

		/// <summary>
		/// Pades feature.
		/// </summary>
		Pades = 7,

		/// <summary>
		/// Xml feature.
		/// </summary>
		Xml = 9,

		/// <summary>
		/// XAdES signature feature.
		/// </summary>
		Xades = 27,

		/// <summary>
		/// Certificate authentication feature.
		/// </summary>
		CertAuth = 33,

		/// <summary>
		/// Certificate authority feature.
		/// </summary>
		CA = 65
	}
}
