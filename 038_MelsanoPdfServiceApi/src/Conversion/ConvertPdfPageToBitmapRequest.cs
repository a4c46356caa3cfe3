using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.PdfService.Api.Conversion
{
    /// <summary>
    /// Request to convert a PDF page to a bitmap.
    /// </summary>
    [AtLeastOneProperty(new[] { nameof(InputBlob), nameof(InputBytes) })]
    public class ConvertPdfPageToBitmapRequest
    {
        /// <summary>
        /// The reference to the blob where the input PDF document is stored.
        /// </summary>
        public BlobReference InputBlob { get; set; }

        /// <summary>
        /// The input PDF document as a byte array.
        /// </summary>
        public byte[] InputBytes { get; set; }

        /// <summary>
        /// The 0-based index of the page you want to convert.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// True if you want a high quality image.
        /// </summary>
        public bool HighQuality { get; set; }

        /// <summary>
        /// How do you want the image encoded?
        /// </summary>
        public BitmapFormats? OutputFormat { get; set; }
    }
}
