namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Validation stamp settings of an organization (stamp box and logo), stored as JSON.
/// </summary>
public class ValidationStampSettingsJson
{
    public bool ShowOnRight { get; set; }
    public bool ShowOnBottom { get; set; }
    public double HeightCentimeters { get; set; }
    public double LeadingCentimeters { get; set; }
    public double TrailingCentimeters { get; set; }
    public double MarginToPageCentimeters { get; set; }
    public bool ShowLogo { get; set; }
    public double LogoWidthCentimeters { get; set; }
    public double LogoHeightCentimeters { get; set; }
    public double LogoMarginRightCentimeters { get; set; }
    public double LogoMarginBottomCentimeters { get; set; }
    public string LogoName { get; set; }
    public string LogoMimeType { get; set; }

    /// <summary>
    /// A logo was uploaded (it is stored beside the settings).
    /// </summary>
    public bool HasLogo { get; set; }
}
