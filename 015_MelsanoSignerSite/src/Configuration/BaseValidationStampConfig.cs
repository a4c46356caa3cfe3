/*
 * Holds stamp placement, size and logo settings as plain settable properties, with every length in
 * centimeters and nonzero defaults for the size, margin and logo values.
 */
namespace Melsano.Signer.Site.Configuration;

public class BaseValidationStampConfig
{
    public bool DisplayOriginalFileWhileDocumentNotConcluded { get; set; }

    /// <summary>
    /// The two placement flags are independent booleans, so nothing here stops both or neither from
    /// being set.
    /// </summary>
    public bool ShowOnRight { get; set; } = true;
    public bool ShowOnBottom { get; set; }

    public double HeightCentimeters { get; set; } = .5;
    public double LeadingCentimeters { get; set; } = 1.5;
    public double TrailingCentimeters { get; set; } = 1.5;
    public double MarginToPageCentimeters { get; set; } = 0.3;

    public bool ShowLogo { get; set; }

    public double LogoWidthCentimeters { get; set; } = 1;
    public double LogoHeightCentimeters { get; set; } = 1;
    public double LogoMarginRightCentimeters { get; set; } = 1;
    public double LogoMarginBottomCentimeters { get; set; } = 1;
}
