using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;

/// <summary>
/// Filters of a batch's entries (each null filter lets all through), paged by entry id.
/// </summary>
public class BioEnrollmentBatchEntrySearchParams : PaginatedListByCursorParams<System.Guid>
{
    public bool? Processed { get; set; }
    public bool? Success { get; set; }
    public string? SubjectIdentifier { get; set; }
    public string? Path { get; set; }
    public string? OrderBy { get; set; }
    public int Offset { get; set; }
}
