using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configuration for the Clickwrap Consent feature — a contract-like agreement the signer
	/// must check before a signature can be applied.
	///
	/// Requires a Terms of Use registered in Manage Texts
	/// (<see cref="CustomTextTypes.TermsOfUse"/>).
	///
	/// Flags are per signature path and default to false.
	/// </summary>
	public class ClickwrapConsentConfig {

		/// <summary>When true, the consent is required before an electronic signature is applied.</summary>
		public bool EnabledForElectronicSignature { get; set; } = false;

		/// <summary>When true, the consent is required before a certificate signature is applied.</summary>
		public bool EnabledForCertificateSignature { get; set; } = false;

		/// <summary>True when at least one of the two signature paths requires the consent.</summary>
		public bool IsEnabled => EnabledForElectronicSignature || EnabledForCertificateSignature;

		/// <summary>
		/// True when the consent must be collected for the given type of signature. When the
		/// path is unknown it collects per the signature type's path (eletronic / certificate).
		/// </summary>
		/// <param name="signatureType">Type of the signature being performed.</param>
		/// <param name="signingPath">Optional preferred signing path.</param>
		public bool RequiresConsent(SignatureTypes signatureType, ClickwrapSigningPath? signingPath) {
			// Any signature type other than CertificateSignature counts toward the electronic
			// path. A type that is neither of the two fixed types can therefore match both paths.
			bool isEletronicSignature = EnabledForElectronicSignature && signatureType != SignatureTypes.CertificateSignature;
			// Example: with only EnabledForCertificateSignature set, an ElectronicSignature
			// request never needs consent, whatever path is given.
			bool isCertificateSignature = EnabledForCertificateSignature && signatureType != SignatureTypes.ElectronicSignature;
			// A null or unmatched path falls back to either flag matching the signature type.
			return signingPath switch {
				ClickwrapSigningPath.Electronic => isEletronicSignature,
				ClickwrapSigningPath.Certificate => isCertificateSignature,
				_ => (isEletronicSignature || isCertificateSignature)
			};
		}

	}

}
