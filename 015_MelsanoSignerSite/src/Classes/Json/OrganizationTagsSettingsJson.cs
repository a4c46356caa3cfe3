namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Tag settings of an organization, stored as JSON in blob storage.
/// </summary>
public class OrganizationTagsSettingsJson
{
    public List<string> TagLabels { get; set; }

    public bool RequireTagOnDocumentCreation { get; set; }

    public bool RequireRegisteredTagLabels { get; set; }
}
