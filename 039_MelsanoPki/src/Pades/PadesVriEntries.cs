/*
 * VRI entry kinds, each sharing its number with the matching DSS entry kind, so a cast maps one to
 * the other; DSS Vri has no counterpart.
 */
namespace Melsano.Pki.Pades {
	public enum PadesVriEntries {
		Cert = PadesDssEntries.Certs,
		Crl = PadesDssEntries.Crls,
		Ocsp = PadesDssEntries.Ocsps,
		PbadPolicyArtifact = PadesDssEntries.PbadPolicyArtifacts,
		PbadLpaArtifact = PadesDssEntries.PbadLpaArtifacts,
		PbadLpaSignature = PadesDssEntries.PbadLpaSignatures
	}
}
