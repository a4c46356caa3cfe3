/*
 * Holds the layout settings for the printer-friendly version. The base class has the summary box,
 * logo and single-signer summary options, with sizes in centimeters. PrinterFriendlyConfig adds
 * the manifest page geometry, font sizes, QR code, watermark and pre-existing signature options.
 */
namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Abstract, so it is used only through derived configs such as PrinterFriendlyConfig.
/// </summary>
public abstract class BasePrinterFriendlyConfig
{
    public bool ShowSummaryRight { get; set; }
    /// <summary>
    /// By default the summary is shown at the bottom and not on the right.
    /// </summary>
    public bool ShowSummaryBottom { get; set; } = true;
    public double SummaryHeightCentimeters { get; set; } = 2.0;
    public double SummaryLeadingCentimeters { get; set; } = 1.5;
    public double SummaryTrailingCentimeters { get; set; } = 3.5;
    public double SummaryMarginToPageCentimeters { get; set; } = 0.3;

    public bool ShowLogo { get; set; } = true;
    public double LogoWidthCentimeters { get; set; } = 1.0;
    public double LogoHeightCentimeters { get; set; } = 1.0;
    public double LogoMarginRightCentimeters { get; set; } = 1.0;
    public double LogoMarginBottomCentimeters { get; set; } = 1.0;

    public bool EnableSingleSignerSummary { get; set; }
    public bool EnableSingleSignerSummaryForMultipleSigners { get; set; }
    public string SingleSignerDateFormat { get; set; }
}

public class PrinterFriendlyConfig : BasePrinterFriendlyConfig
{
	/// <summary>
	/// Customization is allowed unless it is turned off.
	/// </summary>
	public bool AllowCustomization { get; set; } = true;
    public bool ShowQrCode { get; set; } = true;
    public bool ShowQrCodeAccessCode { get; set; }
    public double ManifestPageMargin { get; set; } = 2.5;
    public double ManifestPageHeight { get; set; } = 29.7; // A4 size on portrait
    public int NormalFontSize { get; set; } = 12;
    public int SmallFontSize { get; set; } = 10;
    public double LineHeight { get; set; } = .74;
    public double SummaryFontSize { get; set; } = 8.0;
    public double SmallLineHeight { get; set; } = .6;
    public string EvidenceImagesWatermarkText { get; set; }
    public bool ShowIdScanOnPrinterFriendlyVersion { get; set; }

    public bool IgnorePreExistingSignatures { get; set; } = true;
    /// <summary>
    /// The threshold is 60 seconds by default and is set next to IgnorePreExistingSignatures, which
    /// is on by default.
    /// </summary>
    public int PreExistingSignaturesDocumentCreationTresholdInSeconds { get; set; } = 60;
    public int EmailAttachmentSignersLimit { get; set; } = 30;
    public bool AddWatermarkToSelfies { get; set; }
	public bool HideApproversList { get; set; }

    public bool SanitizeMalformedImageMasks { get; set; }
}
