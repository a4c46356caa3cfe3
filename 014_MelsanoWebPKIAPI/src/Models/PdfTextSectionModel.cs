/*
 * Holds a styled run of text, with its color as a string and an optional font size.
 */
using Melsano.Pki.Pdf;

namespace Melsano.WebPKI.API.Models {
    public class PdfTextSectionModel {
        public PdfTextStyle Style { get; set; }
        public string Text { get; set; }
        public string Color { get; set; }
        public double? FontSize { get; set; }
    }
}
