/*
 * Request and response bodies for starting a PAdES signature and for posting back the signed
 * bytes. The base request adds PDF options to the common start fields, and V1 and V2 differ only
 * in how the PDF travels. The signed-bytes request carries the signature value. The response
 * returns the signed PDF with the signer's certificate and the callback argument.
 */
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Signature;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.PadesSignature {

	public class PadesSignaturePostRequestBase : SignatureStartRequest {
		public PadesVisualRepresentationModel VisualRepresentation { get; set; }
		public PadesMeasurementUnits? MeasurementUnits { get; set; }
		public PadesPageOptimizationModel PageOptimization { get; set; }
		[MaxLength(1024)]
		public string Reason { get; set; }
		/// <summary>
		/// A name such as Sig1 passes the pattern and Sig.1 fails it. Like MaxLength, the pattern
		/// attribute accepts null, so the field can be omitted.
		/// </summary>
		[MaxLength(100)]
		[RegularExpression("^[^.]*$", ErrorMessage = "The provided custom signature field name cannot contain a dot.")]
		public string CustomSignatureFieldName { get; set; }
		public List<PdfMarkModel> PdfMarks { get; set; }
		public bool BypassMarksIfSigned { get; set; }
		public PadesCertificationLevel? CertificationLevel { get; set; }
	}

	/// <summary>
	/// Version 1 carries the PDF bytes; version 2 a file model.
	/// </summary>
	public class PadesSignaturePostRequestV1 : PadesSignaturePostRequestBase {
		public byte[] PdfToSign { get; set; }
	}

	public class PadesSignaturePostRequestV2 : PadesSignaturePostRequestBase {
		public FileModel PdfToSign { get; set; }
	}

	public class PadesSignaturePostResponse : SignatureStartResponse {
	}

	public class PadesSignaturePostSignedBytesRequest {
		[Required]
		public byte[] Signature { get; set; }
	}

	public class PadesSignaturePostSignedBytesResponse {
		public byte[] SignedPdf { get; set; }
		public CertificateModel Certificate { get; set; }
		public string CallbackArgument { get; set; }
	}
}
