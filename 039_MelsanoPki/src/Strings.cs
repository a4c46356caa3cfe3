/// <summary>
/// The library's message strings (in the original, a generated resource class whose resources are
/// not in the tree). Only the messages the code names are here, worded from their names.
/// </summary>
internal static class Strings
{
	internal const string NotAllowedBeNull = " não pode ser nulo";
	internal const string MustBeSet = "deve ser definido";
	internal const string NotRfc3161TsReq = "The content is not an RFC 3161 timestamp request";
	internal const string NotTimestampResponse = "The content is not an RFC 3161 timestamp response";
	internal const string TimestampRequestException_Message = "The timestamp request failed";
	internal const string AttributeCertificate_InvalidIssuerNameFieldMustBeDirectoryName = "Invalid attribute certificate: the issuer name must be a directory name";

	internal static class Attributes
	{
		internal const string AttributeParseError = "The attribute could not be parsed";
		internal const string ServiceNull = "service";
		internal const string IdentNull = "ident";
	}

	internal static class CadesPolicySpec
	{
		internal const string CadesCOnSignatureCheckIntegrity = "A CAdES-C timestamp needs the signature timestamp";
		internal const string CadesCOnCertRefsCheckIntegrity = "A CAdES-C timestamp needs the complete certificate references";
		internal const string CadesCOnRevRefsCheckIntegrity = "A CAdES-C timestamp needs the complete revocation references";
		internal const string CertificateReferencesAttributeRequiresCompleteCertificateReferences = "The certificate references attribute needs the complete certificate references";
		internal const string CertificateReferencesAttributeRequiresCompleteRevocationReferences = "The certificate references attribute needs the complete revocation references";
		internal const string CertificateValuesRequireReferences = "Certificate values need the certificate references";
		internal const string RevocationValuesRequireReferences = "Revocation values need the revocation references";
		internal const string AnchorsRequired = "The policy needs trust anchors";
	}

	internal static class Exceptions
	{
		internal const string CertificateContentInvalid = "The certificate content is invalid";
	}

	internal static class PKCertificateAuthentication
	{
		internal const string ExpectedInstanceWithStore = "This operation needs an instance created with a nonce store";
		internal const string CouldNotDecodeCertificate = "Could not decode the certificate";
	}
}

/// <summary>
/// Fixed ASN.1 strings of the library's own encodings. The original values are not in the tree;
/// this marker only has to be the same when writing and reading compressed objects.
/// </summary>
internal static class BcStrings
{
	internal const string PkiCompressedObject = "PkiCompressedObject";
}
