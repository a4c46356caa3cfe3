using System.ComponentModel.DataAnnotations;

namespace Melsano.PdfService.Api
{
    /// <summary>
    /// Enumeration of the supported output formats for the converted bitmap.
    /// </summary>
    public enum BitmapFormats
    {
        /// <summary>
        /// Portable Network Graphics (PNG) format.
        /// </summary>
        Png = 1,

        /// <summary>
        /// Joint Photographic Experts Group (JPEG) a.k.a JPG format.
        /// </summary>
        Jpeg,

        /// <summary>
        /// Windows Bitmap (.BMP) format.
        /// </summary>
        Bmp,
    }
}
