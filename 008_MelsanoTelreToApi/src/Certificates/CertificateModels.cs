/*
 * Response shapes shared across the API: certificate summaries and full certificates,
 * distinguished names, nested validation results, algorithm identifiers with their values, and CMS
 * content types. CertificateModel extends CertificateSummary and links to its issuer, so a chain
 * can be walked by following Issuer. Validation items can hold inner results, forming a tree that
 * the client's ValidationResults wraps. ErrorModel reuses the same validation results shape.
 */
using Melsano.Pki;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api {

	public class CertificateSummary {
		public string SubjectCommonName { get; set; }
		public string SubjectDisplayName { get; set; }
		public string SubjectIdentifier { get; set; }
		public string EmailAddress { get; set; }
		public string Organization { get; set; }
		public string OrganizationIdentifier { get; set; }
		/// <summary>
		/// Both thumbprints are strings here. The SHA-256 thumbprint also exists as bytes in
		/// CertificateModel.BinaryThumbprintSHA256.
		/// </summary>
		public string Thumbprint { get; set; }
		public string ThumbprintSHA256 { get; set; }
	}

	public partial class CertificateModel : CertificateSummary {
		public NameModel SubjectName { get; set; }
		public NameModel IssuerName { get; set; }
		public string IssuerDisplayName { get; set; }
		public string SerialNumber { get; set; }
		public DateTimeOffset ValidityStart { get; set; }
		public DateTimeOffset ValidityEnd { get; set; }
		/// <summary>
		/// Another CertificateModel with its own Issuer, so the chain is one link per nesting
		/// level.
		/// </summary>
		public CertificateModel Issuer { get; set; }
		public byte[] BinaryThumbprintSHA256 { get; set; }
	}

	public class NameModel {
		public string Country { get; set; }
		public string Organization { get; set; }
		public string OrganizationUnit { get; set; }
		public string DNQualifier { get; set; }
		public string StateName { get; set; }
		public string CommonName { get; set; }
		public string SerialNumber { get; set; }
		public string Locality { get; set; }
		public string Title { get; set; }
		public string Surname { get; set; }
		public string GivenName { get; set; }
		public string Initials { get; set; }
		public string Pseudonym { get; set; }
		public string GenerationQualifier { get; set; }
		public string EmailAddress { get; set; }
		/// <summary>
		/// Keyed by attribute name, with a list per key because a name may repeat an attribute;
		/// each single-valued property above holds one value.
		/// </summary>
		public Dictionary<string, List<string>> AllValues { get; set; }
		public string DNString { get; set; }
	}

	public class ValidationResultsModel {
		public List<ValidationItemModel> PassedChecks { get; set; }
		public List<ValidationItemModel> Errors { get; set; }
		public List<ValidationItemModel> Warnings { get; set; }
	}

	public class ValidationItemModel {
		public ValidationItemTypes Type { get; set; }
		public string Message { get; set; }
		public string Detail { get; set; }
		/// <summary>
		/// Lets one check carry the results of a nested validation; the tree can reach any depth.
		/// </summary>
		public ValidationResultsModel InnerValidationResults { get; set; }
	}

	/// <summary>
	/// Numbering starts at 1, so an unset field (default 0) matches no member. SignatureAlgorithms
	/// uses the same numbering: SHA256 = 3 and SHA256WithRSA = 3.
	/// </summary>
	public enum DigestAlgorithms {
		MD5 = 1,
		SHA1 = 2,
		SHA256 = 3,
		SHA384 = 4,
		SHA512 = 5
	}

	public class DigestAlgorithmAndValueModel {
		public DigestAlgorithms Algorithm { get; set; }
		public byte[] Value { get; set; }
		public string HexValue { get; set; }
	}

	public enum SignatureAlgorithms {
		MD5WithRSA = 1,
		SHA1WithRSA = 2,
		SHA256WithRSA = 3,
		SHA384WithRSA = 4,
		SHA512WithRSA = 5
	}

	public class SignatureAlgorithmIdentifier {
		public SignatureAlgorithms Algorithm { get; set; }
		public string Oid { get; set; }
		public DigestAlgorithms DigestAlgorithm { get; set; }
		public string DigestAlgorithmOid { get; set; }
	}

	public class SignatureAlgorithmAndValueModel {
		public SignatureAlgorithmIdentifier AlgorithmIdentifier { get; set; }
		public byte[] Value { get; set; }
		public string HexValue { get; set; }
	}

	public class SignaturePolicyIdentifierModel {
		public DigestAlgorithmAndValueModel Digest { get; set; }
		public string Oid { get; set; }
		public string Uri { get; set; }
	}

	public enum SecurityContextTypes {
		Standard = 1,
		Custom = 2,
		Subscription = 3
	}

	/// <summary>
	/// Data is 0, so an EncapsulatedContentType that was never set reads as Data. TstInfo is the
	/// content type of a timestamp token.
	/// </summary>
	public enum CmsContentTypes {
		Data = 0,
		SignedData = 1,
		EnvelopedData = 2,
		DigestedData = 3,
		EncryptedData = 4,
		AuthenticatedData = 5,
		TstInfo = 6
	}
}


namespace Melsano.TelreTo.Api {

	/// <summary>
	/// The older error shape: a string code and a detail; ErrorModelV2 carries the typed code.
	/// </summary>
	public class ErrorModel {
		public string Code { get; set; }
		public string Detail { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
