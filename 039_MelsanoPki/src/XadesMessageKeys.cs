/*
 * Internal message keys naming validation checks, from schema and core signature validation
 * through property presence to signing certificate digest and signing time.
 */
namespace Melsano.Pki {
	internal enum XadesMessageKeys {
		SignatureSchemeValid,
		SignatureCoreValidationPassed,
		RequiredSignedPropertyPresent,
		ForbiddenSignedPropertyNotPresent,
		RequiredUnsignedPropertyPresent,
		ForbiddenUnsignedPropertyNotPresent,
		NoUnknownUnsignedPropertyPresent,
		NoRequiredUnsignedPropertyMissing,
		SigningCertificateDigestValid,
		SigningTimePropertyCoherent
	}
}
