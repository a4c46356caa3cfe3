namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Every member is nullable, so an unset value stays null instead of becoming false. A reader must
/// decide what null falls back to. The other config models use plain booleans, which cannot tell
/// unset apart from false.
/// </summary>
public class GeneralSettings
{
    /// <summary>
    /// User will be communicated to accept the terms
    /// </summary>
    public bool? RequireAcceptTermsOfUse { get; set; }

    /// <summary>
    /// Terms of use URL
    /// </summary>
    public string TermsOfUseUrl { get; set; }

    /// <summary>
    /// Display signing date in visual representation
    /// </summary>
    public bool? VisualRepresentationShowSigningDate { get; set; }

    /// <summary>
    /// Display issuer in visual representation
    /// </summary>
    public bool? VisualRepresentationShowIssuer { get; set; }

    /// <summary>
    /// Display company information in visual representation
    /// </summary>
    public bool? VisualRepresentationShowCompanyInformation { get; set; }

    /// <summary>
    /// Omit company owner information in visual representation
    /// </summary>
    public bool? VisualRepresentationOmitCompanyOwnerInformation { get; set; }

    /// <summary>
    /// Display title in visual representation
    /// </summary>
    public bool? VisualRepresentationShowTitle { get; set; }

    /// <summary>
    /// Display signer identifier in visual representation
    /// </summary>
    public bool? VisualRepresentationShowSignerIdentifier { get; set; }
}
