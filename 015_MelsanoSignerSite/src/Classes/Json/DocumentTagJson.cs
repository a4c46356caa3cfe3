namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A tag of a document as stored in events.
/// </summary>
public class DocumentTagJson
{
    public Guid Id { get; set; }

    public string Label { get; set; }

    public string Value { get; set; }
}

/// <summary>
/// Label and value of a tag at one moment (before or after an edit).
/// </summary>
public class DocumentTagDataJson
{
    public string Label { get; set; }

    public string Value { get; set; }
}
