namespace Melsano.PkiExpress
{
	/// <summary>
	/// An enum containing all the return codes of the program.
	/// </summary>
	internal enum ReturnCodes
	{
		/// <summary>
		/// No errors were encountered.
		/// </summary>
		Ok = 0,

		/// <summary>
		/// Invalid syntax.
		/// </summary>
		BadSyntax = 1,

		/// <summary>
		/// Unclassified error.
		/// </summary>
		UnknownError = 2,

		/// <summary>
		/// File not found.
		/// </summary>
		FileNotFound = 3,

		/// <summary>
		/// Bad certificate.
		/// </summary>
		BadCertificate = 4,

		/// <summary>
		/// Bad thumbprint.
		/// </summary>
		BadThumbprint = 5,

		/// <summary>
		/// Bad hash.
		/// </summary>
		BadHash = 6,

		/// <summary>
		/// Bad data.
		/// </summary>
		BadData = 7,

		/// <summary>
		/// Bad signature.
		/// </summary>
		BadSignature = 8,

		/// <summary>
		/// Bad algorithm.
		/// </summary>
		BadAlgorithm = 9,

		/// <summary>
		/// Bad (signature) policy.
		/// </summary>
		BadPolicy = 10,

		/// <summary>
		/// Bad visual representation.
		/// </summary>
		BadVisualRep = 11,

		/// <summary>
		/// Undefined file reference.
		/// </summary>
		UndefinedFileReference = 12,

		/// <summary>
		/// Certificate not found.
		/// </summary>
		CertNotFound = 13,

		/// <summary>
		/// Validation error.
		/// </summary>
		ValidationFailed = 14,

		/// <summary>
		/// IO error.
		/// </summary>
		IOError = 15,

		/// <summary>
		/// no certificates with key
		/// </summary>
		NoCertsWithKey = 16,

		/// <summary>
		/// The operation could not be completed because the program is not activated.
		/// </summary>
		NotActivated = 17,

		/// <summary>
		/// Activation error.
		/// </summary>
		ActivationError = 18,

		/// <summary>
		/// Malformed license.
		/// </summary>
		BadLicense = 19,

		/// <summary>
		/// No license specified.
		/// </summary>
		LicenseNeeded = 20,

		/// <summary>
		/// Invalid license.
		/// </summary>
		InvalidLicense = 21,

		/// <summary>
		/// Access denied.
		/// </summary>
		AccessDenied = 22,

		/// <summary>
		/// Certificate thumbprint needed.
		/// </summary>
		CertThumbNeeded = 23,

		/// <summary>
		/// Illegal changes made to PDF before adding signatures.
		/// </summary>
		BadPdfChanges = 24,

		/// <summary>
		/// The program needs to be updated.
		/// </summary>
		UpdateNeeded = 25,

		/// <summary>
		/// A data file is needed.
		/// </summary>
		DataFileNeeded = 26,

		/// <summary>
		/// PKCS #7 signature contains no encapsulated content info.
		/// </summary>
		NoEncapsulatedContent = 27,

		/// <summary>
		/// Nonce not found in timestamp response.
		/// </summary>
		NonceNotFound = 28,

		/// <summary>
		/// Directory not found.
		/// </summary>
		DirectoryNotFound = 29,

		/// <summary>
		/// Timestamp authority not available.
		/// </summary>
		TimestampAuthorityNotAvailable = 30,

		/// <summary>
		/// Policy requires network, but no network access was allowed.
		/// </summary>
		PolicyRequiresNetwork = 31,

		/// <summary>
		/// The operation requires timestamp options.
		/// </summary>
		TimestampOptionsRequired = 32,

		/// <summary>
		/// Culture not found.
		/// </summary>
		CultureNotFound = 33,

		/// <summary>
		/// Time zone not found.
		/// </summary>
		TimeZoneNotFound = 34,

		/// <summary>
		/// Invalid UTC offset.
		/// </summary>
		InvalidUtcOffset = 35,

		/// <summary>
		/// Key size not supported.
		/// </summary>
		KeySizeNotSupported = 36,

		/// <summary>
		/// Bad key format.
		/// </summary>
		BadKeyFormat = 37,

		/// <summary>
		/// Bad key.
		/// </summary>
		BadKey = 38,

		/// <summary>
		/// Invalid timeout value.
		/// </summary>
		InvalidTimeoutValue = 39
	}
}
