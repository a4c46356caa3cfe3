namespace Melsano.Pki.Pades.Valdeza {
	/// <remarks>
	/// These strings have been purposefully left out of the PDF handlers,
	/// as they are a topic of ISO 32000.
	/// Notice that the values on the C# enums may not match the strings
	/// defined here!
	/// </remarks>
	internal static class PdfDssEntryNames {
		/// <summary>
		/// These are the literal PDF key names; a wrong spelling or case produces a dictionary
		/// readers ignore.
		/// </summary>
		public const string Certs = "Certs";
		public const string Crls = "CRLs";
		public const string Ocsps = "OCSPs";
		public const string PbadPolicyArtifacts = "PBAD_PolicyArtifacts";
		public const string PbadLpaArtifacts = "PBAD_LpaArtifacts";
		public const string PbadLpaSignatures = "PBAD_LpaSignatures";
		public const string Vri = "VRI";
		/// <summary>
		/// Singular names are the per-signature VRI keys matching the plural DSS keys above.
		/// </summary>
		public const string Cert = "Cert";
		public const string Crl = "CRL";
		public const string Ocsp = "OCSP";
		public const string PbadPolicyArtifact = "PBAD_PolicyArtifact";
		public const string PbadLpaArtifact = "PBAD_LpaArtifact";
		public const string PbadLpaSignature = "PBAD_LpaSignature";
	}
}
