/*
 * Holds settings for scaling and placing content on a PDF page: an optional scale factor or target
 * rectangle, alignment, measurement units and page selection. Each property reads and writes its
 * backing field directly, with no validation.
 */
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf {
    public class PdfPageContentScale {

        /// <summary>
        /// Null means no scale factor has been set; the rectangle also starts unset.
        /// </summary>
        private double? _ResizeScale = null;
        private PadesVisualRectangle _ResizeRectangle = null;
        /// <summary>
        /// Starts at the type's default value, with the page number 0, and neither is checked
        /// against the other.
        /// </summary>
        private PdfMarkPageOptions _PageOption = default;
        private int _PageOptionNumber = 0;
        /// <summary>
        /// Until set, placement anchors bottom-left and is measured in centimeters.
        /// </summary>
        private PadesHorizontalAlign _HorizontalAlign = PadesHorizontalAlign.Left;
        private PadesVerticalAlign _VerticalAlign = PadesVerticalAlign.Bottom;
        private PadesMeasurementUnits _MeasurementUnits = PadesMeasurementUnits.Centimeters;

        public PdfPageContentScale() { }

        public PadesHorizontalAlign HorizontalAlign { get { return _HorizontalAlign; } set { _HorizontalAlign = value; } }
        public PadesVerticalAlign VerticalAlign { get { return _VerticalAlign; } set { _VerticalAlign = value; } }
        public double? ResizeScale { get { return _ResizeScale; } set { _ResizeScale = value; } }
        public PadesVisualRectangle ResizeRectangle { get { return _ResizeRectangle; } set { _ResizeRectangle = value; } }
        public PadesMeasurementUnits MeasurementUnits { get { return _MeasurementUnits; } set { _MeasurementUnits = value; } }
        public PdfMarkPageOptions PageOption { get { return _PageOption; } set { _PageOption = value; } }
        public int PageOptionNumber { get { return _PageOptionNumber; } set { _PageOptionNumber = value; } }
    }
}
