/*
 * Flat row shape for an order transactions CSV report: one instance per order, holding the order's
 * number, status and creation date, followed by integer counters of emails, SMS messages and
 * identity, liveness, document and data checks tied to that order. The class only carries values.
 * OrderTransactionsReportCsvModelMap decides which of these properties become columns, what
 * localized header each gets and the column order, so a property added here is not exported until
 * it is also mapped there.
 */
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv;

public class OrderTransactionsReportCsvModel
{
    /// <summary>
    /// The null! initializer only silences nullable warnings. The value is still null at runtime,
    /// so whoever builds the row must assign it before the row is written.
    /// </summary>
    public string OrderNumber { get; set; } = null!;
    public OrderStatus OrderStatus { get; set; }
    public DateTimeOffset CreationDate { get; set; }
    /// <summary>
    /// Counters are plain int, so any counter not assigned for an order stays 0 in the output
    /// rather than blank.
    /// </summary>
    public int EmailCount { get; set; }
    public int CertificateIssueInstructionsEmailCount { get; set; }
    public int OrderHolderIssuesCertificateEmailCount { get; set; }
    public int OrderRevokeCertificateEmailCount { get; set; }
    public int AgentCertificateIssueInstructionsEmailCount { get; set; }
    public int OnlineIssuanceInstructionsEmailCount { get; set; }
    public int EarlyIssueKey2EmailCount { get; set; }
    public int OrderApprovedEmailCount { get; set; }
    public int OrderPendencyEmailCount { get; set; }
    public int OrderVideoConferenceInviteEmailCount { get; set; }
    public int OrderVideoIdentificationEmailCount { get; set; }
    public int OrderOtpEmailCount { get; set; }
    public int OrderCertificateRenewalAlertEmailCount { get; set; }
    public int SmsCount { get; set; }
    public int CertificateIssueInstructionsSmsCount { get; set; }
    public int AgentCertificateIssueInstructionsSmsCount { get; set; }
    public int OnlineIssuanceInstructionsSmsCount { get; set; }
    public int EarlyIssueKey2SmsCount { get; set; }
    public int OrderOtpSmsCount { get; set; }
    public int PSBioCount { get; set; }
    public int NorletraPSBioEnrollCount { get; set; }
    public int NorletraPSBioVerifyCount { get; set; }
    public int NorletraPSBioCpfExistsWithSourceCount { get; set; }
    public int LivenessCompletedCount { get; set; }
    public int FaceTecLivenessStartedCount { get; set; }
    public int FaceTecLivenessCompletedCount { get; set; }
    public int FaceTecLivenessAttemptsCount { get; set; }
    public int FortFaceLivenessStartedCount { get; set; }
    public int FortFaceLivenessCompletedCount { get; set; }
    public int FortFaceLivenessAttemptsCount { get; set; }
    public int OrderVideoIdentificationStartedCount { get; set; }
    public int OrderVideoIdentificationCompletedCount { get; set; }
    public int OrderVideoConferenceFaceAuthenticationCount { get; set; }
    public int PreValidationDocumentFaceMatchingCount { get; set; }
    public int DocumentValidationRequestedCount { get; set; }
    public int AcertpixDocumentoscopiaScoreCount { get; set; }
    public int AcertpixDocumentoscopiaLiteCount { get; set; }
    public int AcertpixDocumentoscopiaProCount { get; set; }
    public int AcertpixFacematchCount { get; set; }
    public int DatavalidBasicCount { get; set; }
    public int DatavalidFacialCount { get; set; }
    public int DatavalidQRCodeCount { get; set; }
    public int SerproCnpjEnterpriseQueriedCount { get; set; }
}
