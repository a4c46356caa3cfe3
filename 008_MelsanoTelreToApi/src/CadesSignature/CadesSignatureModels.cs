/*
 * Plain data shapes for a CAdES (CMS) signature as the API reports it. The signature holds its
 * content type, optional encapsulated content and a list of signers. Each signer holds its digest,
 * signature value, policy, certificate, times, timestamps and validation results. Because a
 * timestamp extends the signature shape, its own Signers nest the same tree again, one level
 * deeper.
 */
using Melsano.TelreTo.Api.File;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.CadesSignature {

	public class CadesSignatureModel {
		public CmsContentTypes EncapsulatedContentType { get; set; }
		/// <summary>
		/// EncapsulatedContent is only meaningful when this is true; read this flag first.
		/// </summary>
		public bool HasEncapsulatedContent { get; set; }
		public FileModel EncapsulatedContent { get; set; }
		public List<CadesSignerModel> Signers { get; set; }
	}

	/// <summary>
	/// A timestamp is itself a CMS signature, so it reuses the signature fields and adds the
	/// timestamp data.
	/// </summary>
	public class CadesTimestampModel : CadesSignatureModel {
		public DateTimeOffset GenTime { get; set; }
		public string SerialNumber { get; set; }
		public DigestAlgorithmAndValueModel MessageImprint { get; set; }
	}

	public class CadesSignerModel {
		public DigestAlgorithmAndValueModel MessageDigest { get; set; }
		public SignatureAlgorithmAndValueModel Signature { get; set; }
		public SignaturePolicyIdentifierModel SignaturePolicy { get; set; }
		public CertificateModel Certificate { get; set; }
		public DateTimeOffset? SigningTime { get; set; }
		public DateTimeOffset? CertifiedDateReference { get; set; }
		/// <summary>
		/// Timestamps and ArchiveTimestamps are kept in separate lists. Each entry is a full
		/// CadesTimestampModel with its own signers and validation results.
		/// </summary>
		public List<CadesTimestampModel> Timestamps { get; set; }
		public List<CadesTimestampModel> ArchiveTimestamps { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
