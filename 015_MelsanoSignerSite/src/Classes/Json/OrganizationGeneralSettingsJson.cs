namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// General settings of an organization, stored as JSON in blob storage. Null toggles fall back to
/// the instance settings or configuration.
/// </summary>
public class OrganizationGeneralSettingsJson
{
    public bool HideDownloadOptionForPendingDocuments { get; set; }

    public bool? ShowSignerIdentifier { get; set; }

    public List<string> ParticipantTitles { get; set; }

    public bool? CentralizedLinkRequiresDigitalSignature { get; set; }

    public bool? CentralizedLinkAllowsRefusal { get; set; }
}
