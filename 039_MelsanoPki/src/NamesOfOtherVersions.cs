namespace Melsano.Pki {
	/// <summary>
	/// Names other versions of the SDK give to values of this one (as the parts built on them call
	/// them). They are not enum members, so the values keep their own names when shown.
	/// </summary>
	public static class NamesOfOtherVersions {
		extension(InclusionLevel) {
			/// <summary>
			/// "Must include": here the fullest inclusion, the whole chain.
			/// </summary>
			public static InclusionLevel Required => InclusionLevel.WholeChain;
		}
		extension(X509DataFields) {
			public static X509DataFields IssuerSerial => X509DataFields.X509IssuerSerial;
			public static X509DataFields SubjectName => X509DataFields.X509SubjectName;
			public static X509DataFields SKI => X509DataFields.X509Ski;
		}
		extension(Pades.PadesSubFilters) {
			public static Pades.PadesSubFilters AdobeExtension => Pades.PadesSubFilters.AdbePkcs7Detached;
		}
		extension(Pdf.PdfTextStyle) {
			public static Pdf.PdfTextStyle None => Pdf.PdfTextStyle.Normal;
			public static Pdf.PdfTextStyle Regular => Pdf.PdfTextStyle.Normal;
		}
		extension(PemObjects) {
			public static PemObjects Certificate => PemObjects.PKCertificate;
		}
		extension(KeyUsage) {
			/// <summary>
			/// RFC 5280's later name of the nonRepudiation bit.
			/// </summary>
			public static KeyUsage ContentCommitment => KeyUsage.NonRepudiation;
		}
		extension(OcspStatus) {
			/// <summary>
			/// A request the responder cannot answer (unknown or mismatched issuer): RFC 6960's
			/// "unauthorized".
			/// </summary>
			public static OcspStatus InvalidRequest => OcspStatus.Unauthorized;
		}
		extension(NameGeneratorTypePolicies) {
			public static NameGeneratorTypePolicies OnlyPrintableString => NameGeneratorTypePolicies.PrintableStringsOnly;
			public static NameGeneratorTypePolicies OnlyAscii => NameGeneratorTypePolicies.PrintableStringsOnly;
			public static NameGeneratorTypePolicies AllAllowed => NameGeneratorTypePolicies.Utf8StringsWhenPossible;
			// Names whose policy their callers do not tell: the printable-when-possible one, which
			// refuses no value (accented names fall back to UTF-8).
			public static NameGeneratorTypePolicies OnlyLatin => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies SMimeSubjectDN => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies List => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies ListFoldPrint => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies Html => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies ComponentSeparatedByMultipleWhitespaces => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies BerEncodingAlwaysOctetString => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
			public static NameGeneratorTypePolicies IssuerAllowed => NameGeneratorTypePolicies.Utf8StringsWhenNecessary;
		}
	}
}

namespace Melsano.Pki.Issuer {
	/// <summary>
	/// Certificate levels under the names other versions of the SDK give them.
	/// </summary>
	public static class CertificateChainLevelsOfOtherVersions {
		extension(CertificateChainLevels) {
			/// <summary>
			/// The level of a certificate of any holder: an end entity, unless the formatter sets a CA level.
			/// </summary>
			public static CertificateChainLevels Any => CertificateChainLevels.EndEntity;
			/// <summary>
			/// One level below the root: a subordinate CA.
			/// </summary>
			public static CertificateChainLevels One => CertificateChainLevels.Subordinate;
			/// <summary>
			/// A self-signed (root) CA certificate.
			/// </summary>
			public static CertificateChainLevels CACertificateLevel => CertificateChainLevels.RootCA;
		}
	}
}
