using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Signature;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.CadesSignature {

	/// <summary>
	/// EncapsulateContent left null counts as true; it is not read when co-signing.
	/// </summary>
	public class CadesSignaturePostRequestBase : SignatureStartRequest {
		public bool? EncapsulateContent { get; set; }
	}

	public class CadesSignaturePostRequestV1 : CadesSignaturePostRequestBase {
		public byte[] ContentToSign { get; set; }
		public byte[] CmsToCoSign { get; set; }
	}

	/// <summary>
	/// Version 2 adds the data hashes, for signing without the content.
	/// </summary>
	public class CadesSignaturePostRequestV2 : CadesSignaturePostRequestV1 {
		public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
	}

	/// <summary>
	/// Version 3 takes file models instead of bytes.
	/// </summary>
	public class CadesSignaturePostRequestV3 : CadesSignaturePostRequestBase {
		public FileModel FileToSign { get; set; }
		public FileModel CmsToCoSign { get; set; }
		public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
	}

	public class CadesSignaturePostResponse : SignatureStartResponse {
	}

	public class CadesSignaturePostSignedBytesRequest {
		[Required]
		public byte[] Signature { get; set; }
	}

	public class CadesSignaturePostSignedBytesResponse {
		public byte[] Cms { get; set; }
		public CertificateModel Certificate { get; set; }
		public string CallbackArgument { get; set; }
	}

	public class OpenCadesSignatureRequestModel : OpenSignatureRequestModel {
		public bool ExtractEncapsulatedContent { get; set; }
	}
}
