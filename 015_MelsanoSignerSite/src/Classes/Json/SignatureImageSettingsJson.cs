namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Signature image settings of an organization, stored as JSON in blob storage.
/// </summary>
public class SignatureImageSettingsJson
{
    public bool? VisualRepresentationEnabled { get; set; }

    public bool AlignTextOnMiddle { get; set; }

    public bool AllowSignerCustomization { get; set; }

    public string ImageName { get; set; }

    public string MimeType { get; set; }

    public string StorageId { get; set; }
}
