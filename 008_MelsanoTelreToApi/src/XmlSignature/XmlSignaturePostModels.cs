/*
 * Request and response bodies for XML signatures. The start request carries the XML bytes and
 * where to place the signature element. The full-document and single-element subclasses differ
 * only in ElementToSignId. As with PAdES, the signature value is posted back in a request, and the
 * signed XML comes out with the certificate and the callback argument.
 */
using Melsano.TelreTo.Api.Signature;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.XmlSignature {

	public class XmlSignatureStartRequest : SignatureStartRequest {
		public byte[] Xml { get; set; }
		public XmlElementLocationModel SignatureElementLocation { get; set; }
	}

	/// <summary>
	/// Signs the whole XML document (XmlDSig).
	/// </summary>
	public class FullXmlSignaturePostRequest : XmlSignatureStartRequest {
	}

	/// <summary>
	/// Signs one element, found by its ID.
	/// </summary>
	public class XmlElementSignaturePostRequest : XmlSignatureStartRequest {
		public string ElementToSignId { get; set; }
	}

	public class XmlSignaturePostResponse : SignatureStartResponse {
	}

	public class XmlSignaturePostSignedBytesRequest {
		[Required]
		public byte[] Signature { get; set; }
	}

	public class XmlSignaturePostSignedBytesResponse {
		public byte[] SignedXml { get; set; }
		public CertificateModel Certificate { get; set; }
		public string CallbackArgument { get; set; }
	}

	public class OpenXmlSignatureRequestModel : OpenSignatureRequestModel {
	}

	public class XmlSignatureResponseModel {
		public List<XmlSignatureModel> Signatures { get; set; }
	}
}
