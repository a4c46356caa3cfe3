/*
 * Holds the validation stamp options, including an optional custom text mark.
 * ValidationStampCustomMarkConfig turns its centimetre settings into a PadesVisualRectangle
 * attached to one page edge. The margin sets the distance from that edge, and the height becomes
 * the mark's thickness across it. The leading and trailing values inset the mark along the edge.
 */
using Melsano.Pki.Pades;
using Microsoft.VisualBasic;
using System.Drawing;
using Color = System.Drawing.Color;


namespace Melsano.Signer.Site.Configuration;

public class ValidationStampConfig : BaseValidationStampConfig
{
    public bool Enabled { get; set; }
    public ValidationStampCustomMarkConfig CustomMark { get; set; }
    /// <summary>
    /// Allows the original document to be customized, options that must contain this property set to true are CustomMark and AddSimplifiedManifest
    /// </summary>
    public bool AllowCustomization { get; set; }
    /// <summary>
    /// Defaults to true, unlike the other flags, so omitting it from configuration keeps downloads
    /// of the original file allowed.
    /// </summary>
    public bool AllowOriginalFileDownload { get; set; } = true;
    public bool AddSimplifiedManifest { get; set; }
    public bool EnableEditFlow { get; set; }
}

public class ValidationStampCustomMarkConfig
{
    public string Text { get; set; }
    public string TagNameForConditionalDisplay { get; set; }
    public MarkPositions Position { get; set; }
    public PadesHorizontalAlign HorizontalAlign { get; set; } = PadesHorizontalAlign.Right;
    public PadesVerticalAlign VerticalAlign { get; set; } = PadesVerticalAlign.Center;
    /// <summary>
    /// This is the mark's thickness: a height for top and bottom marks, and a width for left and
    /// right marks.
    /// </summary>
    public double HeightCentimeters { get; set; } = 0.6;
    public KnownColor? Color { get; set; }
    public double MarginToPageCentimeters { get; set; } = 0.2;
    public double LeadingCentimeters { get; set; }
    public double TrailingCentimeters { get; set; }

    /// <summary>
    /// Each case sets only the fields that its layout needs. Any Position other than Top, Bottom or
    /// Left, including an undefined enum value, falls to the right-edge layout.
    /// </summary>
    public PadesVisualRectangle GetRectangle()
    {
        switch (Position)
        {
            case MarkPositions.Top:
                // With the defaults, a top mark sits 0.2 cm from the top and is 0.6 cm tall, with
                // Left and Right both 0.
                return new PadesVisualRectangle
                {
                    Top = MarginToPageCentimeters,
                    Height = HeightCentimeters,
                    Left = LeadingCentimeters,
                    Right = TrailingCentimeters
                };
            case MarkPositions.Bottom:
                return new PadesVisualRectangle
                {
                    Bottom = MarginToPageCentimeters,
                    Height = HeightCentimeters,
                    Left = LeadingCentimeters,
                    Right = TrailingCentimeters
                };

            // For side marks, leading and trailing are measured from the top and bottom, so the
            // mark runs vertically along the edge.
            case MarkPositions.Left:
                return new PadesVisualRectangle
                {
                    Top = LeadingCentimeters,
                    Bottom = TrailingCentimeters,
                    Width = HeightCentimeters,
                    Left = MarginToPageCentimeters,
                };
            default:
                return new PadesVisualRectangle
                {
                    Top = LeadingCentimeters,
                    Bottom = TrailingCentimeters,
                    Width = HeightCentimeters,
                    Right = MarginToPageCentimeters,
                };
        }
        
    }
}
