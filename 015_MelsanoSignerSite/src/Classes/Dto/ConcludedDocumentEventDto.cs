using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A document concluded in a period and when (the instance concluded documents report).
/// </summary>
public class ConcludedDocumentEventDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string StatusCode { get; set; }
    public DateTime CreationDateUtc { get; set; }
    public DateTime UpdateDateUtc { get; set; }
    public Guid CreatedById { get; set; }
    public string CreatedByName { get; set; }
    /// <summary>Null when an application created the document.</summary>
    public User CreatedByUser { get; set; }
    public Subscription Organization { get; set; }
    public string MimeType { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsEnvelope { get; set; }
    public DateTimeOffset ConclusionDate { get; set; }
}
