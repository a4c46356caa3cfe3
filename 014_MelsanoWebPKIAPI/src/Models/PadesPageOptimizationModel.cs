/*
 * Sets page optimization by standard paper size or custom size, with an optional orientation.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPKI.API.Models {
	public class PadesPageOptimizationModel {
		public PaperSizes? PaperSize { get; set; }
		public PadesSize CustomPaperSize { get; set; }
		public PageOrientations? PageOrientation { get; set; }
	}
}
