/*
 * Recorded operation kinds with explicit values 0 to 14, each tagged with a short Code string;
 * started and completed pairs share a prefix and end in ST or CP.
 */
using Melsano.DataAnnotations;
namespace Melsano.TelreTo.Api
{
	public enum Operations
	{
		[Code("TK_GEN")]
		AccessTokenGenerated = 0,
		[Code("TK_REV")]
		AccessTokensRevoked = 1,
		[Code("CAUTH_ST")]
		CertAuthStarted = 2,
		[Code("CAUTH_CP")]
		CertAuthCompleted = 3,
		[Code("P_SIG_ST")]
		PadesSignatureStarted = 4,
		[Code("P_SIG_CP")]
		PadesSignatureCompleted = 5,
		[Code("C_SIG_ST")]
		CadesSignatureStarted = 6,
		[Code("C_SIG_CP")]
		CadesSignatureCompleted = 7,
		[Code("X_SIG_ST")]
		XmlSignatureStarted = 8,
		[Code("X_SIG_CP")]
		XmlSignatureCompleted = 9,
		[Code("OPEN_SIG")]
		OpenSignature = 10,
		/// <summary>
		/// The TST and PDF_MARK codes also tag TransactionTypes members, so a code string is unique
		/// only within its own enum.
		/// </summary>
		[Code("TST")]
		IssueTimestamp = 11,
		[Code("PDF_MARK")]
		AddPdfMarks = 12,
		[Code("PEND_SIG")]
		GetPendingSignature = 13,
		[Code("SET_SIG")]
		SetPendingSignature = 14
	}
}
