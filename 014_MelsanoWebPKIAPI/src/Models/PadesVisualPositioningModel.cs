/*
 * Places a visual signature: page number, measurement units, optional page optimization, and Auto
 * or Manual placement models.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPKI.API.Models {
	public class PadesVisualPositioningModel {
		public int PageNumber { get; set; }
		public PadesMeasurementUnits MeasurementUnits { get; set; }
		public PadesPageOptimizationModel PageOptimization { get; set; }
		public PadesVisualAutoPositioningModel Auto { get; set; }
		public PadesVisualRectangle Manual { get; set; }
	}
}
