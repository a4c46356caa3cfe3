/*
 * Holds sizes and switches for visual signature marks. Sizes are set in centimetres as measured on
 * an A4 page. The derived properties divide both width and height by 29.7, the long side of A4 in
 * centimetres. They then multiply that fraction by 841.92004 to get points. The derived values are
 * recomputed on every read, so changing a centimetre setting updates them immediately.
 */
using Melsano.Signer.Api;


namespace Melsano.Signer.Site.Configuration;

public class VisualRepresentationConfig
{
    public bool Enabled { get; set; } = true;
    public bool SignaturePositioningRequired { get; set; }
    public bool SignaturePositioningEnabledByDefault { get; set; }
    public double SignatureWidthCentimetersOnA4 { get; set; } = 5.85;
    public double SignatureHeightCentimetersOnA4 { get; set; } = 1.45;
    public double SignatureInitialsWidthCentimetersOnA4 { get; set; } = 1.5;
    public double SignatureInitialsHeightCentimetersOnA4 { get; set; } = 1.5;
    public double AuthenticationStampWidthCentimetersOnA4 { get; set; } = 2;
    public double AuthenticationStampHeightCentimetersOnA4 { get; set; } = 2;
    public double AuthenticationSignatureWidthCentimetersOnA4 { get; set; } = 19.31;
    public double AuthenticationSignatureHeightCentimetersOnA4 { get; set; } = 3.436;
    /// <summary>
    /// Width divided by height, about 4.03 with the defaults. Because these are doubles, a
    /// configured height of 0 yields infinity instead of throwing.
    /// </summary>
    public double SignatureAspectRatio => SignatureWidthCentimetersOnA4 / SignatureHeightCentimetersOnA4;
    /// <summary>
    /// Widths are also divided by 29.7, so every ratio is a fraction of the A4 long side; the
    /// default 5.85 cm gives about 0.197.
    /// </summary>
    public double SignatureWidthPageRatio => SignatureWidthCentimetersOnA4 / 29.7;
    public double SignatureHeightPageRatio => SignatureHeightCentimetersOnA4 / 29.7;
    /// <summary>
    /// The ratio times 841.92004: the default 5.85 cm width becomes about 165.8 points, and the
    /// 1.45 cm height about 41.1 points.
    /// </summary>
    public double SignatureWidthPagePoints => SignatureWidthPageRatio * 841.92004;
    public double SignatureHeightPagePoints => SignatureHeightPageRatio * 841.92004;
    public double SignatureInitialsWidthPageRatio => SignatureInitialsWidthCentimetersOnA4 / 29.7;
    public double SignatureInitialsHeightPageRatio => SignatureInitialsHeightCentimetersOnA4 / 29.7;
    public double SignatureInitialsWidthPagePoints => SignatureInitialsWidthPageRatio * 841.92004;
    public double SignatureInitialsHeightPagePoints => SignatureInitialsHeightPageRatio * 841.92004;
    public double AuthenticationStampWidthPageRatio => AuthenticationStampWidthCentimetersOnA4 / 29.7;
    public double AuthenticationStampHeightPageRatio => AuthenticationStampHeightCentimetersOnA4 / 29.7;
    public double AuthenticationStampWidthPagePoints => AuthenticationStampWidthPageRatio * 841.92004;
    public double AuthenticationStampHeightPagePoints => AuthenticationStampHeightPageRatio * 841.92004;
    /// <summary>
    /// Only page ratios are derived for the authentication signature; unlike the other sizes, it
    /// has no point values.
    /// </summary>
    public double AuthenticationSignatureWidthPageRatio => AuthenticationSignatureWidthCentimetersOnA4 / 29.7;
    public double AuthenticationSignatureHeightPageRatio => AuthenticationSignatureHeightCentimetersOnA4 / 29.7;
    public SignatureInitialsModes SignatureInitialsSignerDefaultMode { get; set; }
    public bool DisableAutomaticSignaturePositioning { get; set; }
    // Instance defaults, used when neither the document nor the organization sets a value.
    public bool SignerPositioningEnabled { get; set; } = true;
    public AutomaticSignaturePositioningModes AutomaticSignaturePositioning { get; set; } = AutomaticSignaturePositioningModes.Disabled;
    public bool AnchoredMarksEnabled { get; set; }
    public double TextVerticalMarginMultiplier { get; set; } = 1.0;
    public double TextHorizontalMarginMultiplier { get; set; } = 1.0;
    public bool EnableSignaturePositionConfirmation { get; set; }
}
