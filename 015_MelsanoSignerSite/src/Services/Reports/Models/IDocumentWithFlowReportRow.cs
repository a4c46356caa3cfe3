namespace Melsano.Signer.Site.Services.Reports.Models;

/// <summary>
/// Flow-aware contract for document report rows.
/// </summary>
public interface IDocumentWithFlowReportRow : IDocumentReportRow
{
    int SignaturesCount { get; set; }
    /// <summary>
    /// Signers, approvers and observers are each held as one string per row.
    /// </summary>
    string Signers { get; set; }
    string Approvers { get; set; }
    string Observers { get; set; }
}
