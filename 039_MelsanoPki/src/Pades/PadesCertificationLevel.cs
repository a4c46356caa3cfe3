/*
 * Certification levels 0 to 3, from not certified to allowing no changes.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesCertificationLevel {
		NotCertified = 0,
		CertifiedFormFilling = 1,
		CertifiedFormFillingAndAnnotations = 2,
		CertifiedNoChangesAllowed = 3
	}
}
