namespace Melsano.Pki {
	/// <summary>
	/// Categories that other versions of the SDK set failure levels for (as the parts built on them
	/// call them); here each stands for the one item of the category whose level a policy may
	/// relax. They are not enum members, so the items keep their own names when shown.
	/// </summary>
	public static class ValidationItemTypesOfOtherVersions {
		extension(ValidationItemTypes) {
			public static ValidationItemTypes SignedAttribute => ValidationItemTypes.UnknownSignedAttributesPresent;
			public static ValidationItemTypes UnsignedAttribute => ValidationItemTypes.UnknownUnsignedAttributesPresent;
			public static ValidationItemTypes RevocationStatus => ValidationItemTypes.CertificateRevocationStatusUnknown;
			public static ValidationItemTypes SignaturePolicies => ValidationItemTypes.UnacceptableSignaturePolicy;
			public static ValidationItemTypes PadesSignaturePolicies => ValidationItemTypes.PdfAnnotationChangesAfterSignature;
			public static ValidationItemTypes ChainOk => ValidationItemTypes.CertificateValidationFailed;
		}
	}
}
