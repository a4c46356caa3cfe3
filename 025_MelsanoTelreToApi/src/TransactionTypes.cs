/*
 * Transaction kinds, each with a Code string; Timestamp also carries ShowParameter naming the
 * timestamp plan id parameter.
 */
using Melsano.DataAnnotations;
namespace Melsano.TelreTo.Api
{
	public enum TransactionTypes
	{
		[Code("PADES_S")]
		PadesSignature = 0,
		[Code("AUTH")]
		CertAuthentication = 1,
		[Code("CADES_S")]
		CadesSignature = 2,
		[Code("XML_S")]
		XmlSignature = 3,
		[Code("TST")]
		[ShowParameter(TransactionTypeParameters.TimestampPlanId)]
		Timestamp = 4,
		[Code("OPEN_S")]
		OpenSignature = 5,
		[Code("PDF_MARK")]
		AddPdfMarks = 6,
	}
}
