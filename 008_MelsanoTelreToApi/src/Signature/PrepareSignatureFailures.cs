/*
 * Numbered from 1, so zero names no failure; the session variant numbers differently.
 */
namespace Melsano.TelreTo.Api.Signature
{
	public enum PrepareSignatureFailures
	{
		PdfAlreadySigned = 1,
		CorruptedPdf = 2,
		CertificateValidationFailed = 3,
		PasswordProtectedPdf = 4,
		PdfAConversionFailed = 5,
		PdfANonCompliant = 6,
	}
}
