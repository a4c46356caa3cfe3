namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// The signing tags page (SigningTags settings): its size and margins in centimetres; unset values keep the
/// page SigningTagsHelper has always drawn.
/// </summary>
public class SigningTagsConfig
{
    public double PageHeight { get; set; } = 9.8;
    public double PageWidth { get; set; } = 14.7;
    public double PageMarginTop { get; set; } = 2.3;
    public double PageMarginRight { get; set; } = 0.2;
    public double PageMarginBottom { get; set; } = 0.7;
    public double PageMarginLeft { get; set; } = 3.5;
}
