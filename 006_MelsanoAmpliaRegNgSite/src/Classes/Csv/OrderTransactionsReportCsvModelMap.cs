/*
 * Builds the CsvHelper class map that writes OrderTransactionsReportCsvModel rows as CSV with
 * localized headers. The constructor registers every property of the model, one call each.
 * CsvHelper lays out columns in the order the calls are made, so the sequence here is the column
 * sequence in the report. Header text comes from a string localizer scoped to ReportsService
 * resources and is resolved once, while the map is constructed, under the UI culture current at
 * that moment. A map instance built for one culture keeps those headers even if it is reused later
 * under another culture.
 */
using CsvHelper.Configuration;
using Melsano.AmpliaRegNg.Site.Business;
using Microsoft.Extensions.Localization;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv;

public class OrderTransactionsReportCsvModelMap : ClassMap<OrderTransactionsReportCsvModel>
{
    /// <summary>
    /// Each header is fetched by a resource key. The localizer indexer returns a LocalizedString,
    /// which converts implicitly to the string that Name expects.
    /// </summary>
    public OrderTransactionsReportCsvModelMap(IStringLocalizer<ReportsService> localizer)
    {
        // The second argument, true, tells CsvHelper to reuse a member map already registered for
        // this property instead of adding a duplicate. Calling Map twice for the same property
        // therefore updates one column rather than producing two.
        Map(m => m.OrderNumber, true).Name(localizer["OrderNumber"]);
        // This is the only key that differs from its property name. The OrderStatus column is
        // looked up under "Status", so the resource entry must be called Status, and an entry
        // named OrderStatus would not apply.
        Map(m => m.OrderStatus, true).Name(localizer["Status"]);
        Map(m => m.CreationDate, true).Name(localizer["CreationDate"]);
        // The email group opens with the EmailCount column and is followed by the more specific
        // email counters, and the SMS group is laid out the same way. Moving a line here moves its
        // column in the file.
        Map(m => m.EmailCount, true).Name(localizer["EmailCount"]);
        Map(m => m.CertificateIssueInstructionsEmailCount, true).Name(localizer["CertificateIssueInstructionsEmailCount"]);
        Map(m => m.OrderHolderIssuesCertificateEmailCount, true).Name(localizer["OrderHolderIssuesCertificateEmailCount"]);
        Map(m => m.OrderRevokeCertificateEmailCount, true).Name(localizer["OrderRevokeCertificateEmailCount"]);
        Map(m => m.AgentCertificateIssueInstructionsEmailCount, true).Name(localizer["AgentCertificateIssueInstructionsEmailCount"]);
        Map(m => m.OnlineIssuanceInstructionsEmailCount, true).Name(localizer["OnlineIssuanceInstructionsEmailCount"]);
        Map(m => m.EarlyIssueKey2EmailCount, true).Name(localizer["EarlyIssueKey2EmailCount"]);
        Map(m => m.OrderApprovedEmailCount, true).Name(localizer["OrderApprovedEmailCount"]);
        Map(m => m.OrderPendencyEmailCount, true).Name(localizer["OrderPendencyEmailCount"]);
        Map(m => m.OrderVideoConferenceInviteEmailCount, true).Name(localizer["OrderVideoConferenceInviteEmailCount"]);
        Map(m => m.OrderVideoIdentificationEmailCount, true).Name(localizer["OrderVideoIdentificationEmailCount"]);
        Map(m => m.OrderOtpEmailCount, true).Name(localizer["OrderOtpEmailCount"]);
        Map(m => m.OrderCertificateRenewalAlertEmailCount, true).Name(localizer["OrderCertificateRenewalAlertEmailCount"]);
        Map(m => m.SmsCount, true).Name(localizer["SmsCount"]);
        Map(m => m.CertificateIssueInstructionsSmsCount, true).Name(localizer["CertificateIssueInstructionsSmsCount"]);
        Map(m => m.AgentCertificateIssueInstructionsSmsCount, true).Name(localizer["AgentCertificateIssueInstructionsSmsCount"]);
        Map(m => m.OnlineIssuanceInstructionsSmsCount, true).Name(localizer["OnlineIssuanceInstructionsSmsCount"]);
        Map(m => m.EarlyIssueKey2SmsCount, true).Name(localizer["EarlyIssueKey2SmsCount"]);
        Map(m => m.OrderOtpSmsCount, true).Name(localizer["OrderOtpSmsCount"]);
        Map(m => m.PSBioCount, true).Name(localizer["PSBioCount"]);
        Map(m => m.NorletraPSBioEnrollCount, true).Name(localizer["NorletraPSBioEnrollCount"]);
        Map(m => m.NorletraPSBioVerifyCount, true).Name(localizer["NorletraPSBioVerifyCount"]);
        Map(m => m.NorletraPSBioCpfExistsWithSourceCount, true).Name(localizer["NorletraPSBioCpfExistsWithSourceCount"]);
        Map(m => m.LivenessCompletedCount, true).Name(localizer["LivenessCompletedCount"]);
        Map(m => m.FaceTecLivenessStartedCount, true).Name(localizer["FaceTecLivenessStartedCount"]);
        Map(m => m.FaceTecLivenessCompletedCount, true).Name(localizer["FaceTecLivenessCompletedCount"]);
        Map(m => m.FaceTecLivenessAttemptsCount, true).Name(localizer["FaceTecLivenessAttemptsCount"]);
        Map(m => m.FortFaceLivenessStartedCount, true).Name(localizer["FortFaceLivenessStartedCount"]);
        Map(m => m.FortFaceLivenessCompletedCount, true).Name(localizer["FortFaceLivenessCompletedCount"]);
        Map(m => m.FortFaceLivenessAttemptsCount, true).Name(localizer["FortFaceLivenessAttemptsCount"]);
        Map(m => m.OrderVideoIdentificationStartedCount, true).Name(localizer["OrderVideoIdentificationStartedCount"]);
        Map(m => m.OrderVideoIdentificationCompletedCount, true).Name(localizer["OrderVideoIdentificationCompletedCount"]);        
        Map(m => m.OrderVideoConferenceFaceAuthenticationCount, true).Name(localizer["OrderVideoConferenceFaceAuthenticationCount"]);
        Map(m => m.PreValidationDocumentFaceMatchingCount, true).Name(localizer["PreValidationDocumentFaceMatchingCount"]);
        Map(m => m.DocumentValidationRequestedCount, true).Name(localizer["DocumentValidationRequestedCount"]);
        Map(m => m.AcertpixDocumentoscopiaScoreCount, true).Name(localizer["AcertpixDocumentoscopiaScoreCount"]);
        Map(m => m.AcertpixDocumentoscopiaLiteCount, true).Name(localizer["AcertpixDocumentoscopiaLiteCount"]);
        Map(m => m.AcertpixDocumentoscopiaProCount, true).Name(localizer["AcertpixDocumentoscopiaProCount"]);
        Map(m => m.AcertpixFacematchCount, true).Name(localizer["AcertpixFacematchCount"]);
        Map(m => m.DatavalidBasicCount, true).Name(localizer["DatavalidBasicCount"]);
        Map(m => m.DatavalidFacialCount, true).Name(localizer["DatavalidFacialCount"]);
        Map(m => m.DatavalidQRCodeCount, true).Name(localizer["DatavalidQRCodeCount"]);
        // This is the last mapped member, so it is the rightmost column. A new model property also
        // needs a Map call here, because once a class map is registered, unmapped properties get
        // no column.
        Map(m => m.SerproCnpjEnterpriseQueriedCount, true).Name(localizer["SerproCnpjEnterpriseQueriedCount"]);
    }
}
