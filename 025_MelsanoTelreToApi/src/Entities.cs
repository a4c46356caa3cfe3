/*
 * Entity kinds numbered 1 to 19 with explicit values, so reordering members keeps each number, and
 * a zero value matches no member.
 */
namespace Melsano.TelreTo.Api
{
	public enum Entities
	{
		User = 1,
		Event = 2,
		Setting = 3,
		Authentication = 4,
		PendingSignature = 5,
		TrustedRoot = 6,
		SecurityContext = 7,
		Certificate = 8,
		Blob = 9,
		Policy = 10,
		IntermediateCA = 11,
		TimestampPlan = 12,
		TimestampRequester = 13,
		SignatureProcess = 14,
		ApiTransaction = 15,
		PadesSignature = 16,
		CadesSignature = 17,
		XmlSignature = 18,
		ApiTransactionLimit = 19
	}
}
