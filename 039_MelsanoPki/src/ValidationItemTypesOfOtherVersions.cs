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
			// The same items under the names other versions give them.
			public static ValidationItemTypes Revocation => ValidationItemTypes.CertificateRevocationStatusUnknown;
			public static ValidationItemTypes RevocationUnknown => ValidationItemTypes.CertificateRevocationStatusUnknown;
			public static ValidationItemTypes UntrustedChain => ValidationItemTypes.CertificateChainRootNotTrusted;
			public static ValidationItemTypes SigningTimeBefore => ValidationItemTypes.SigningTimeOutOfCertificateValidity;
			public static ValidationItemTypes SigningTimeAfter => ValidationItemTypes.SigningTimeOutOfCertificateValidity;
			public static ValidationItemTypes RequiredAttributeAbsent => ValidationItemTypes.RequiredSignedAttributeMissing;
			public static ValidationItemTypes UnknownAttribute => ValidationItemTypes.UnknownSignedAttributesPresent;
			public static ValidationItemTypes ForbiddenAttributePresent => ValidationItemTypes.ForbiddenSignedAttributePresent;
		}
	}
}
