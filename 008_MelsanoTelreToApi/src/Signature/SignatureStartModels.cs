/*
 * Shapes shared by the start-and-complete signature flow and by opening existing signatures. A
 * start request names a policy and an optional security context. The start response returns a
 * Token with the data or hash to sign and its digest OID. A complete request posts the signature
 * back, and the result carries the signed file, the certificate and the callback argument.
 */
using Melsano.TelreTo.Api.File;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Signature {

	/// <summary>
	/// Common part of the start requests of the PAdES, CAdES and XML signature APIs. With a
	/// certificate given, the data to sign comes back in the start response.
	/// </summary>
	public class SignatureStartRequest {
		public byte[] Certificate { get; set; }
		/// <summary>
		/// Not nullable, so every start request carries a policy id; the Standard*SignaturePolicies
		/// classes hold ready-made ids.
		/// </summary>
		public Guid SignaturePolicyId { get; set; }
		public Guid? SecurityContextId { get; set; }
		public bool? IgnoreRevocationStatusUnknown { get; set; }
		[MaxLength(2048)]
		public string CallbackArgument { get; set; }
	}

	public class SignatureStartResponse {
		public string Token { get; set; }
		public byte[] ToSignData { get; set; }
		public byte[] ToSignHash { get; set; }
		public string DigestAlgorithmOid { get; set; }
		public CertificateModel Certificate { get; set; }
	}

	public class CompleteSignatureRequest {
		public byte[] Signature { get; set; }
		public bool ForceBlobResult { get; set; }
	}

	public class SignatureResultModel {
		public FileModel SignatureFile { get; set; }
		public CertificateModel Certificate { get; set; }
		public string CallbackArgument { get; set; }
	}

	public class OpenSignatureRequestModel {
		[Required]
		public FileModel File { get; set; }
		public bool Validate { get; set; }
		public Guid? DefaultSignaturePolicyId { get; set; }
		public List<Guid> AcceptableExplicitPolicies { get; set; }
		public Guid? SecurityContextId { get; set; }
		public bool? IgnoreRevocationStatusUnknown { get; set; }
		public bool TrustUncertifiedSigningTime { get; set; }
		public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
	}
}
