/*
 * Summary of one bio subject for a dashboard, tied to a subscription and identified by an optional
 * identifier string.
 */
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;

public class BioSubjectSummary
{
    public Guid Id { get; set; }
    public Guid SubscriptionId { get; set; }
    public string? Identifier { get; set; }
    public bool HasIdentificationDocument { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    /// <summary>
    /// Both current ids are nullable, so a subject can exist with no current face or document.
    /// </summary>
    public Guid? CurrentFaceId { get; set; }
    public Guid? CurrentIdentificationDocumentId { get; set; }
}
