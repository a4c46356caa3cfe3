namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A tag of a document before and after an edit, stored in the edit event.
/// </summary>
public class EditedDocumentTagJson
{
    public Guid Id { get; set; }

    public DocumentTagDataJson Previous { get; set; }

    public DocumentTagDataJson Current { get; set; }
}
