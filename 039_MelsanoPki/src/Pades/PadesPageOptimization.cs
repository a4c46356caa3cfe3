/*
 * Holds page settings as a plain mutable bag of an optional standard paper size, a custom paper
 * size and an orientation, none of them validated or checked against each other.
 */
namespace Melsano.Pki.Pades {
	public class PadesPageOptimization {
		PaperSizes? paperSize;
		PadesSize customPaperSize;
		PageOrientations pageOrientation;

		public PadesPageOptimization() {
		}

		public PaperSizes? PaperSize {
			get { return paperSize; }
			set { paperSize = value; }
		}

		public PadesSize CustomPaperSize {
			get { return customPaperSize; }
			set { customPaperSize = value; }
		}

		public PageOrientations PageOrientation {
			get { return pageOrientation; }
			set { pageOrientation = value; }
		}
	}
}
