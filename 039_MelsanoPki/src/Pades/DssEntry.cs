using System.Collections.Generic;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Per-signature validation data: the field name, the signer's certificate and its validation
	/// results. VriCustomEntries and CmsSignedData are not set by the constructor and stay null
	/// until assigned.
	/// </summary>
	public class DssEntry {
		ValidationResults vr;
		PKCertificate signingCertificate;
		string signatureFieldName;
		List<VriCustomEntry> vriCustomEntries;
		byte[] cmsSignedData;

		public DssEntry(string fieldName, PKCertificate signingCertificate, ValidationResults vr) {
			SignatureFieldName = fieldName;
			SigningCertificate = signingCertificate;
			Vr = vr;
		}

		/// <summary>
		/// Gets or sets the validation results.
		/// </summary>
		public ValidationResults Vr {
			get { return this.vr; }
			set { this.vr = value; }
		}

		/// <summary>
		/// Gets or sets the signing certificate.
		/// </summary>
		public PKCertificate SigningCertificate {
			get { return signingCertificate; }
			set { signingCertificate = value; }
		}

		/// <summary>
		/// Gets or sets the signature field name.
		/// </summary>
		public string SignatureFieldName {
			get { return signatureFieldName; }
			set { signatureFieldName = value; }
		}

		internal List<VriCustomEntry> VriCustomEntries {
			get { return vriCustomEntries; }
			set { vriCustomEntries = value; }
		}

		internal byte[] CmsSignedData {
			get { return cmsSignedData; }
			set { cmsSignedData = value; }
		}
	}
}
