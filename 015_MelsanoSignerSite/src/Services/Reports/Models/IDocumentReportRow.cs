namespace Melsano.Signer.Site.Services.Reports.Models;

/// <summary>
/// Base contract shared by every row exported by the document report service —
/// works for both the document-only shape and the document-with-flow shape.
/// </summary>
public interface IDocumentReportRow
{
    /// <summary>
    /// Every field is a string, so dates and other values are formatted before a row is built.
    /// </summary>
    string Id { get; set; }
    string Name { get; set; }
    string Status { get; set; }
    string CreationDate { get; set; }
    string UpdateDate { get; set; }
    string CreatedBy { get; set; }
    string CreatedBySocialName { get; set; }
    string CreatorEmailAddress { get; set; }
    string CreatorIdentifier { get; set; }
    string Organization { get; set; }
}
