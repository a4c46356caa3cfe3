/*
 * Describes a PDF mark box: measurement units, container, background and border colors as strings,
 * border width, page optimization and the list of elements it holds.
 */
using Melsano.Pki.Pades;
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class PdfMarkModel {
        public PadesMeasurementUnits MeasurementUnits { get; set; }
        public PadesVisualRectangle Container { get; set; }
        public string BackgroundColor { get; set; }
        public double BorderWidth { get; set; }
        public string BorderColor { get; set; }
        public PadesPageOptimizationModel PageOptimization { get; set; }
        public List<PdfMarkElementModel> Elements { get; set; }
    }
}
