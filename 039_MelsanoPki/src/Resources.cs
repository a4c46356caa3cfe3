/*
 * Holds the library's fixed text and data by name. Resources carries message strings, labels,
 * language bundle slots and byte-array slots for schemas and a font. Errors carries the signers'
 * failure messages, some of which are format strings with placeholders. CultureKeys lists the
 * CAdES validation message keys, and Culture.GetString hands a key and its parameters to
 * Language.GetString. PKLibrary.Localizer returns whatever key it is given, unchanged.
 */
namespace Melsano.Pki
{
	/// <summary>
	/// The library's resources (in the original, a generated resource class). The messages are
	/// worded from their names. Files that are not in the tree give null: the language bundles
	/// (so messages fall back to their keys), the XML schemas and the Roboto font.
	/// </summary>
	internal static class Resources
	{
		internal const string CadesIsRequiredToDecompress = "The CAdES signature is required to decompress this object";
		internal const string CompressedObjectVerificationFailure = "The compressed object could not be verified";
		internal const string GenericAccessSupportMessage = null;
		internal const string ErrorCRLDpNotFullName = "The CRL distribution point is not a full name";
		internal const string ErrorCRLNextUpdateNull = "The CRL has no next update";
		internal const string ErrorCrlGenIssuerNull = "The CRL issuer must be set";
		internal const string ErrorCrlGenNextUpdateNull = "The CRL next update must be set";
		internal const string ErrorCrlGenSerialNumberNull = "The CRL number must be set";
		internal const string ErrorCrlGenSignatureAlgMismatch = "The signature algorithm does not match the issuer's key";
		internal const string ErrorCrlGenSignatureAlgNull = "The signature algorithm must be set";
		internal const string ErrorCrlGenSignatureKeyNull = "The signing key must be set";
		internal const string ErrorCrlGenThisUpdateNull = "The CRL this update must be set";
		internal const string ErrorDistributionPointNotFullName = "The distribution point is not a full name";
		internal const string ErrorIssuerOfDPNotDirName = "The issuer of the distribution point is not a directory name";
		internal const string ErrorMultipleOrInvalidNameForDPIssuer = "The distribution point issuer has several or invalid names";
		internal const string ErrorReadingCrl = "Error reading the CRL";
		internal const string ErrorSignatureNull = "signature";
		internal const string ErrorToSignBytesNull = "toSignBytes";
		internal const string lblProofOfApproval = "Proof of approval";
		internal const string lblProofOfCreation = "Proof of creation";
		internal const string lblProofOfDelivery = "Proof of delivery";
		internal const string lblProofOfOrigin = "Proof of origin";
		internal const string lblProofOfReceipt = "Proof of receipt";
		internal const string lblProofOfSender = "Proof of sender";
		internal const string lblUrn = "urn";
		internal const string language_en_US = "";
		internal const string language_pt_BR = "";
		internal const string language_es_ES = "";
		/// <summary>
		/// These byte-array slots are null, so any code that reads a schema or the font must cope
		/// with a null array instead of assuming bytes.
		/// </summary>
		internal static readonly byte[] xmldsig_core_schema = null;
		internal static readonly byte[] XAdES = null;
		internal static readonly byte[] XAdESv141 = null;
		internal static readonly byte[] Roboto_Regular_ttf = null;
	}

	/// <summary>
	/// Error messages of the signers, worded from their names.
	/// </summary>
	internal static class Errors
	{
		/// <summary>
		/// This is a format string with one placeholder, {0}, so it must be formatted with exactly
		/// one argument. Passing none throws a FormatException.
		/// </summary>
		internal const string Cades_AttributeGenerationWasRequired = "The attribute {0} was required but could not be generated";
		internal const string Cades_CouldNotBuildALevelTimestamp = "Could not build a timestamp for the signature level";
		internal const string ComputeSignatureHashNotAvailable = "The hash to sign is not available";
		internal const string ComputeSignatureNotCalled = "ComputeSignature was not called";
		internal const string Sig_NoSignature = "There is no signature";
		internal const string Xml_BadId = "The id is not a valid XML name";
		internal const string Xml_BadTransferData = "The transfer data is invalid";
		/// <summary>
		/// The trailing space is there so that the XPath can be appended directly. For example,
		/// appending "/a/b" gives "Could not find the element with the XPath /a/b".
		/// </summary>
		internal const string Xml_CouldntFindElementWithXPath = "Could not find the element with the XPath ";
		internal const string Xml_NoPolicy = "No signature policy was set";
		internal const string Xml_NoSigningCertificate = "No signing certificate was set";
		internal const string Xml_SignatureTimestampNeeded = "The policy needs a signature timestamp but no timestamp requester was set";
		internal const string Xml_ToSignHashNotFound = "The hash to sign was not found";
	}

	/// <summary>
	/// Messages of the CAdES validation, looked up in the language bundles like the other message
	/// keys (key "CultureKeys.Name").
	/// </summary>
	internal enum CultureKeys
	{
		/// <summary>
		/// The values take implicit numbers from 0 in declaration order. Inserting a member in the
		/// middle renumbers every member after it, which matters wherever the numbers, rather than
		/// the names, are stored or compared.
		/// </summary>
		AttributeName_ContentType, AttributeName_MessageDigest, AttributeName_SignaturePolicy, AttributeName_SigningCertificate,
		CadesCTimestampMissingSignerInfo, CertMissingKeyUsageForTimestamp, CertRefsMismatch, ChainDoesNotContain,
		DataSignedInexistent, Date_0_EqualsTo_1, FailedToDecodeSignatureFile,
		FormatValidationMessage_ArchiveTimestampDate, FormatValidationMessage_ArchiveTimestampDateFail,
		FormatValidationMessage_CadesCTimestampDate, FormatValidationMessage_CadesCTimestampDateFail,
		FormatValidationMessage_FailedToValidateArchiveTimestamp, FormatValidationMessage_FailedToValidateCadesCTimestamp,
		FormatValidationMessage_FailedToValidateSignatureTimestamp, FormatValidationMessage_SignatureTimestampDate,
		FormatValidationMessage_SignatureTimestampDateFail, MoreThanOneCompleteCertRefs, MoreThanOneCompleteRevocationRefs,
		NoEncapsulatedContent, NoValidArchiveTimestampFound, NoValidCadesCTimestampFound, NoValidSignatureTimestampFound,
		NumberOfCertRefsMismatch, SignaturePolicyDigestMismatch, SignaturePolicyOidMismatch, SigningTimeCertificateValidityError,
		ValidationPolicyMustNotBeNull, WithWarnings,
	}

	/// <summary>
	/// This is a thin forwarder, so message lookup and fallback behave exactly as
	/// Language.GetString does for these keys.
	/// </summary>
	internal static class Culture
	{
		/// <summary>
		/// Because parameters is a params array, a call with only a key passes an empty array
		/// rather than null.
		/// </summary>
		internal static string GetString(CultureKeys key, params object[] parameters)
		{
			return Language.GetString(key, parameters);
		}
	}

	/// <summary>
	/// Messages of the certificate issuers, by key.
	/// </summary>
	internal static class PKLibrary
	{
		internal static class Localizer
		{
			/// <summary>
			/// No lookup takes place: the result is the key itself. A caller therefore shows the
			/// key text as its message, and a null key gives null.
			/// </summary>
			internal static string GetString(string key)
			{
				return key;
			}
		}
	}
}
