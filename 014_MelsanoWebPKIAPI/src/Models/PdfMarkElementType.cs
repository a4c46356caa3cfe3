/*
 * Defines two element kinds, 1 and 2, so an unset 0 names neither.
 */
namespace Melsano.WebPKI.API.Models {
    public enum PdfMarkElementType {
        Text = 1,

        Image = 2
    }
}
