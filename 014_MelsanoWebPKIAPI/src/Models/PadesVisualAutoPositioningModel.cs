/*
 * Sets automatic placement: a container, the signature rectangle size and the spacing between
 * rows.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPKI.API.Models {
	public class PadesVisualAutoPositioningModel {
		public PadesVisualRectangle Container { get; set; }
		public PadesSize SignatureRectangleSize { get; set; }
		public double RowSpacing { get; set; }
	}
}
