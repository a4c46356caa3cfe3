/*
 * Certificate summary for a signed terms-of-use record: subject, issuer, validity window, and
 * whether it is ICP Brazil.
 */
using System;

namespace Melsano.Signer.Api.TermsOfUse
{
	public class SignedTermsOfUseCertificateModel
	{
		public string SubjectName { get; set; }

		public string IssuerName { get; set; }

		public DateTimeOffset ValidityStart { get; set; }

		public DateTimeOffset ValidityEnd { get; set; }

		public bool IsIcpBrazilCertificate { get; set; }
	}
}
