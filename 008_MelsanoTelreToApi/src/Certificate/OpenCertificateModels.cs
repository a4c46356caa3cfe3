using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Certificate
{
	/// <summary>
	/// Decodes a certificate and, when asked, validates it in the given security context.
	/// </summary>
	public class OpenCertificateRequest
	{
		[Required]
		public byte[] Certificate { get; set; }
		public bool Validate { get; set; }
		public Guid? SecurityContextId { get; set; }
	}

	public class OpenCertificateResponse
	{
		public CertificateModel Certificate { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
