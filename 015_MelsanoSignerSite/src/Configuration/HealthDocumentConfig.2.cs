/*
 * Holds measurements in centimeters for laying out a QR code and a message on health documents,
 * along with a font size and a flag that disables the note.
 */
namespace Melsano.Signer.Site.Configuration;

public class HealthDocumentConfig
{
    public double HeightReductionCentimeters { get; set; } = 1.8;
    public double MarginBottomCentimeters { get; set; } = 0.5;
    public double QrCodeLeadingCentimeters { get; set; } = 1.5;
    public double QrCodeWidthCentimeters { get; set; } = 2.2;
    public double QrCodeHeightCentimeters { get; set; } = 1.8;
    /// <summary>
    /// This is the only size here whose name does not say it is in centimeters.
    /// </summary>
    public double FontSize { get; set; } = 10;
    public double MessageLeadingCentimeters { get; set; } = 3.6;
    public double MessageTrailingCentimeters { get; set; } = 1.5;
    public double MessageHeightCentimeters { get; set; } = 1.8;
    public double MessageVerticalOffsetCentimeters { get; set; } = 0.15;
    public bool DisableNote { get; set; }
}
