/*
 * Result of completed issuing: the validity window, authority name, certificate bytes and label,
 * and a State string.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteCertificateIssuingResponse
	{
		public DateTimeOffset CertificateValidityStart { get; set; }
		public DateTimeOffset CertificateValidityEnd { get; set; }
		public string AuthorityName { get; set; }
		public byte[] CertificateContent { get; set; }
		public string CertificateLabel { get; set; }
		public string State { get; set; }
	}
}
