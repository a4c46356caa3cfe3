/*
 * Locates a visual element by page number, measurement units and page optimization, with separate
 * Auto and Manual placement objects.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPki.CommonApi {
	public class PadesVisualPositioningModel {
		public PadesVisualPositioningModel() {}

		/// <summary>
		/// Plain int, so it is zero when unset.
		/// </summary>
		public int PageNumber { get; set; }

		public PadesMeasurementUnits MeasurementUnits { get; set; }

		public PadesPageOptimizationModel PageOptimization { get; set; }

		public PadesVisualAutoPositioningModel Auto { get; set; }

		public PadesVisualRectangle Manual { get; set; }
	}
}
