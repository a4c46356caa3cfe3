/*
 * Holds an image resource for a mark, with an optional opacity.
 */
namespace Melsano.WebPKI.API.Models {
    public class PdfMarkImageModel {
        public double? Opacity { get; set; }
        public ResourceContentOrReference Resource { get; set; }
    }
}
