/*
 * Top of the mark structure: units, container, background and border styling, page optimization
 * and element list.
 */
using Melsano.Pki.Pades;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	public class PdfMarkModel {
		public PdfMarkModel() {}

		public PadesMeasurementUnits MeasurementUnits { get; set; }

		public PadesVisualRectangle Container { get; set; }

		/// <summary>
		/// Colors are plain strings, and their format is not checked here.
		/// </summary>
		public string BackgroundColor { get; set; }

		public double BorderWidth { get; set; }

		public string BorderColor { get; set; }

		public PadesPageOptimizationModel PageOptimization { get; set; }

		public List<PdfMarkElementModel> Elements { get; set; }
	}
}
