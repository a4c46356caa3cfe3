/*
 * Shapes the description of a CAdES signature: information on the encapsulated content, plus a
 * list of signers. Each signer has its digest, algorithms, policy, certificate, times, timestamps
 * and validation outcome.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class CadesSignatureModel {
		public CmsContentTypes EncapsulatedContentType { get; set; }
		public bool HasEncapsulatedContent { get; set; }
		public byte[] EncapsulatedContent { get; set; }
		public List<CadesSignerModel> Signers { get; set; }
	}

	/// <summary>
	/// Both the signature algorithm and the digest algorithm are described twice, once by OID and
	/// once by name.
	/// </summary>
	public class SignatureAlgorithmModel {
		public byte[] SignatureValue { get; set; }
		public string SignatureAlgorithmOid { get; set; }
		public string SignatureAlgorithmName { get; set; }
		public string DigestAlgorithmOid { get; set; }
		public string DigestAlgorithmName { get; set; }
	}

	public class SignaturePolicyIdentifierModel {
		public DigestModel Digest { get; set; }
		public string Oid { get; set; }
		public string Uri { get; set; }
	}
	
	/// <summary>
	/// A timestamp inherits content and signers from CadesSignatureModel, so a signer's timestamps
	/// can hold their own signers and timestamps to any depth.
	/// </summary>
	public class CadesTimestampModel : CadesSignatureModel{
		public System.DateTimeOffset GenTime { get; set; }
		public string SerialNumber { get; set; }
		public DigestModel MessageImprint { get; set; }
	}

	public class CadesSignerModel {
		public DigestModel MessageDigest { get; set; }
		public SignatureAlgorithmModel Signature { get; set; }
		public SignaturePolicyIdentifierModel SignaturePolicy { get; set; }
		public CertificateModel Certificate { get; set; }
		public System.DateTimeOffset? SigningTime { get; set; }
		public System.DateTimeOffset? CertifiedDateReference { get; set; }
		public List<CadesTimestampModel> Timestamps { get; set; }
		public string SigningDescription { get; set; }
		public bool? IsValid { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
