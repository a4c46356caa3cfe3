/*
 * Holds layout and content options for the printer-friendly version of documents. The abstract
 * base holds the summary and logo measurements that any derived config inherits, and
 * PrinterFriendlyConfig adds manifest page sizes, fonts, QR code display, handling of pre-existing
 * signatures and options for evidence images.
 */
namespace Melsano.Signer.Site.Configuration;

public abstract class BasePrinterFriendlyConfig
{
    
    public bool ShowSummaryRight { get; set; }
    
    public bool ShowLogo { get; set; } = true;
    
    public bool ShowSummaryBottom { get; set; } = true;
    
    public bool EnableSingleSignerSummary { get; set; }
    
    public bool EnableSingleSignerSummaryForMultipleSigners { get; set; }
    
    public double SummaryHeightCentimeters { get; set; } = 2;
    
    public double SummaryLeadingCentimeters { get; set; } = 1.5;
    
    public double SummaryTrailingCentimeters { get; set; } = 3.5;
    
    public double SummaryMarginToPageCentimeters { get; set; } = .3;
    
    public double LogoWidthCentimeters { get; set; } = 1;
    
    public double LogoHeightCentimeters { get; set; } = 1;
    
    public double LogoMarginRightCentimeters { get; set; } = 1;
    
    public double LogoMarginBottomCentimeters { get; set; } = 1;
    
    /// <summary>
    /// Has no default format, so it stays null unless configured.
    /// </summary>
    public string SingleSignerDateFormat { get; set; }
}

public class PrinterFriendlyConfig : BasePrinterFriendlyConfig
{
    /// <summary>
    /// Customization, the QR code and the bottom summary are all on by default.
    /// </summary>
    public bool AllowCustomization { get; set; } = true;

    public bool ShowQrCodeAccessCode { get; set; }

    public bool ShowQrCode { get; set; } = true;

    public double ManifestPageMargin { get; set; } = 2.5;

    /// <summary>
    /// 29.7 is the height of an A4 page in centimeters.
    /// </summary>
    public double ManifestPageHeight { get; set; } = 29.7;

    public int NormalFontSize { get; set; } = 12;

    public int SmallFontSize { get; set; } = 10;

    public double LineHeight { get; set; } = 0.74;
    
    public double SummaryFontSize { get; set; } = 8;

    public double SmallLineHeight { get; set; } = 0.6;

    /// <summary>
    /// On by default, and used together with the 60-second threshold measured against document
    /// creation.
    /// </summary>
    public bool IgnorePreExistingSignatures { get; set; } = true;

    public int PreExistingSignaturesDocumentCreationTresholdInSeconds { get; set; } = 60;
    
    public int EmailAttachmentSignersLimit { get; set; } = 30;
    
    public string EvidenceImagesWatermarkText { get; set; }

    public bool ShowIdScanOnPrinterFriendlyVersion { get; set; }

    public bool AddWatermarkToSelfies { get; set; }
    
    public bool HideApproversList { get; set; }
}
