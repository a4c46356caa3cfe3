namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Printer-friendly version settings of an organization (summary box and logo), stored as JSON.
/// </summary>
public class PrinterFriendlySettingsJson
{
    public bool ShowSummaryRight { get; set; }
    public bool ShowSummaryBottom { get; set; }
    public double SummaryHeightCentimeters { get; set; }
    public double SummaryLeadingCentimeters { get; set; }
    public double SummaryTrailingCentimeters { get; set; }
    public double SummaryMarginToPageCentimeters { get; set; }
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
