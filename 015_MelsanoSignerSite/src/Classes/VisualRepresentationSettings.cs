namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Instance settings of the signature visual representation (the signer identifier may be
/// overridden by the organization).
/// </summary>
public class VisualRepresentationSettings
{
    public bool ShowIssuer { get; set; }
    public bool ShowSigningDate { get; set; }
    public bool ShowCompanyInformation { get; set; }
    public bool OmitCompanyOwnerInformation { get; set; }
    public bool ShowTitle { get; set; }
    public bool ShowSignerIdentifier { get; set; }
}
