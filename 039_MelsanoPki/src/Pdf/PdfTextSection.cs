using System.Drawing;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// A run of text of a text mark, with its own font size, style and color.
    /// </summary>
    public class PdfTextSection
    {
        public string Text { get; set; }

        public double? FontSize { get; set; }

        public PdfTextStyle Style { get; set; } = PdfTextStyle.Normal;

        public Color Color { get; set; } = Color.Black;
    }
}
