/*
 * Per-order row of transaction counts for the order transactions report, keyed by OrderId, with
 * the order number, status code and creation time. Every other member is an int tally of one kind
 * of step: a message, biometric, liveness, document or video step. OrderTransactionsReportItem
 * carries a subset of these counters with a typed status and an offset-aware date.
 */
namespace Melsano.AmpliaRegNg.Api.Reports;

public class OrderTransactionsReportData
{
	public Guid OrderId { get; set; }
	public string Number { get; set; } = null!;
	/// <summary>
	/// Status comes as a raw string here, while OrderTransactionsReportItem exposes it as the
	/// OrderStatus enum.
	/// </summary>
	public string StatusCode { get; set; } = null!;
	/// <summary>
	/// A plain DateTime with no offset, unlike the DateTimeOffset used in
	/// OrderTransactionsReportItem.
	/// </summary>
	public DateTime CreationDateUtc { get; set; }
	/// <summary>
	/// EmailCount and SmsCount sit beside many per-template email and SMS counters, and nothing in
	/// this class ties the totals to their sum.
	/// </summary>
	public int EmailCount { get; set; }
	public int SmsCount { get; set; }
	public int PSBioCount { get; set; }
	public int CertificateIssueInstructionsEmailCount { get; set; }
	public int CertificateIssueInstructionsSmsCount { get; set; }
	public int OrderHolderIssuesCertificateEmailCount { get; set; }
	public int OrderRevokeCertificateEmailCount { get; set; }
	public int AgentCertificateIssueInstructionsEmailCount { get; set; }
	public int AgentCertificateIssueInstructionsSmsCount { get; set; }
	public int OnlineIssuanceInstructionsEmailCount { get; set; }
	public int OnlineIssuanceInstructionsSmsCount { get; set; }
	public int EarlyIssueKey2EmailCount { get; set; }
	public int EarlyIssueKey2SmsCount { get; set; }
	public int OrderApprovedEmailCount { get; set; }
	public int OrderPendencyEmailCount { get; set; }
	public int OrderVideoConferenceInviteEmailCount { get; set; }
	public int OrderVideoIdentificationEmailCount { get; set; }
	public int OrderOtpSmsCount { get; set; }
	public int OrderOtpEmailCount { get; set; }
	public int OrderCertificateRenewalAlertEmailCount { get; set; }
	public int NorletraPSBioEnrollCount { get; set; }
	public int NorletraPSBioVerifyCount { get; set; }
	public int NorletraPSBioCpfExistsWithSourceCount { get; set; }
	/// <summary>
	/// Liveness counters are split by provider into started, completed and attempts, next to the
	/// overall completed count.
	/// </summary>
	public int LivenessCompletedCount { get; set; }
	public int FaceTecLivenessStartedCount { get; set; }
	public int FaceTecLivenessCompletedCount { get; set; }
	public int FaceTecLivenessAttemptsCount { get; set; }
	public int FortFaceLivenessStartedCount { get; set; }
	public int FortFaceLivenessCompletedCount { get; set; }
	public int FortFaceLivenessAttemptsCount { get; set; }
	public int DocumentValidationCount { get; set; }
	public int DocumentValidationRequestedCount { get; set; }
	public int AcertpixDocumentoscopiaScoreCount { get; set; }
	public int AcertpixDocumentoscopiaLiteCount { get; set; }
	public int AcertpixDocumentoscopiaProCount { get; set; }
	public int AcertpixFacematchCount { get; set; }
	public int DatavalidBasicCount { get; set; }
	public int DatavalidFacialCount { get; set; }
	public int DatavalidQRCodeCount { get; set; }
	public int SerproCnpjEnterpriseQueriedCount { get; set; }
	public int OrderVideoIdentificationStartedCount { get; set; }
	public int OrderVideoIdentificationCompletedCount { get; set; }
	public int OrderVideoConferenceFaceAuthenticationCount { get; set; }
	/// <summary>
	/// PreValidationDocumentFaceMatchingTransaction count
	/// </summary>
	/// <example>2</example>
	public int PreValidationDocumentFaceMatchingCount { get; set; }
}
