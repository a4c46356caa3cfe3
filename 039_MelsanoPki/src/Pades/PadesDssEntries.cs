/*
 * Kinds of DSS dictionary entries, numbered 1 to 7 with Vri last.
 */
namespace Melsano.Pki.Pades {
	public enum PadesDssEntries {
		Certs = 1,
		Crls = 2,
		Ocsps = 3,
		PbadPolicyArtifacts = 4,
		PbadLpaArtifacts = 5,
		PbadLpaSignatures = 6,
		Vri = 7
	}
}
