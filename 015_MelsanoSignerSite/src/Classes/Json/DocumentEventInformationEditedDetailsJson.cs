/*
 * Records one edit of a document's information. For each field it keeps the previous and current
 * value plus a flag saying whether it changed, and it lists the tags added, edited or deleted.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Details of a document information edit event (name, description, expiration, access
/// validation, tags), stored as JSON.
/// </summary>
public class DocumentEventInformationEditedDetailsJson
{
    public string PreviousName { get; set; }
    public string CurrentName { get; set; }
    public bool HasChangedName { get; set; }

    public string PreviousDescription { get; set; }
    public string CurrentDescription { get; set; }
    public bool HasChangedDescription { get; set; }

    public DateTimeOffset? PreviousExpirationDate { get; set; }
    public DateTimeOffset? CurrentExpirationDate { get; set; }
    public bool HasChangedExpirationDate { get; set; }

    public DocumentAccessValidationType? PreviousAccessValidationType { get; set; }
    public DocumentAccessValidationType? CurrentAccessValidationType { get; set; }
    public bool HasChangedAccessValidationType { get; set; }

    public List<DocumentTagJson> AddedTags { get; set; }
    public List<EditedDocumentTagJson> EditedTags { get; set; }
    public List<DocumentTagJson> DeletedTags { get; set; }

    /// <summary>
    /// Computed from the three lists rather than stored, with a null list counting as empty:
    /// AddedTags null, EditedTags empty and one DeletedTags entry give true. The other HasChanged
    /// flags are plain settable values that hold whatever the writer set, and nothing checks them
    /// against their pairs.
    /// </summary>
    public bool HasChangedTags => AddedTags?.Count > 0 || EditedTags?.Count > 0 || DeletedTags?.Count > 0;
}
