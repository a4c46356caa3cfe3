/*
 * Same failures as PrepareSignatureFailures minus certificate validation, so later numbers shift
 * down by one.
 */
namespace Melsano.TelreTo.Api.SignatureSessions
{
	public enum PrepareSessionSignatureFailures
	{
		PdfAlreadySigned = 1,
		CorruptedPdf = 2,
		PasswordProtectedPdf = 3,
		PdfAConversionFailed = 4,
		PdfANonCompliant = 5,
	}
}
