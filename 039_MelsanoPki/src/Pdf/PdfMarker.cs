using iTextSharp.text.pdf;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Writes marks (text and images) on the pages of a PDF.
    /// </summary>
    public partial class PdfMarker
    {
        /// <summary>
        /// A PDF opened for reading, on which marks are placed.
        /// </summary>
        public class Context
        {
            internal PdfReader Reader { get; set; }

            /// <summary>
            /// The number of pages in the PDF.
            /// </summary>
            public int PageCount => Reader.NumberOfPages;

            /// <summary>
            /// Gets the size (as rotated) of a page, 1-based, in the given units.
            /// </summary>
            public PageDimensions GetPageDimensions(int pageNumber, PadesMeasurementUnits measurementUnits)
            {
                var rect = Reader.GetPageSizeWithRotation(pageNumber);
                var factor = measurementUnits == PadesMeasurementUnits.PdfPoints ? 1 : PdfRectangleUtil.ComputePointsPerCmFactor(rect, null);
                return new PageDimensions
                {
                    MeasurementUnits = measurementUnits,
                    Width = rect.Width / factor,
                    Height = rect.Height / factor,
                    Rotation = Reader.GetPageRotation(pageNumber),
                };
            }
        }
    }
}
