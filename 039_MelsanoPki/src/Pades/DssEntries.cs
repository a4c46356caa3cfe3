/*
 * PDF dictionary key names for a PAdES Document Security Store, kept as shared string constants so
 * every use spells each key the same way.
 */
namespace Melsano.Pki.Pades
{
	internal static class DssEntries
	{
		public const string Vri = "VRI";
		public const string Certs = "Certs";
		public const string Crls = "CRLs";
		public const string Ocsps = "OCSPs";

		/// <summary>
		/// These singular keys belong inside each per-signature VRI entry, while the plural keys
		/// above sit in the store dictionary itself.
		/// </summary>
		public const string Cert = "Cert";
		public const string Crl = "CRL";
		public const string Ocsp = "OCSP";

		public const string PbadPolicyArtifacts = "PBAD_PolicyArtifacts";
		public const string PbadLpaArtifacts = "PBAD_LpaArtifacts";
		public const string PbadLpaSignatures = "PBAD_LpaSignatures";
	}
}
