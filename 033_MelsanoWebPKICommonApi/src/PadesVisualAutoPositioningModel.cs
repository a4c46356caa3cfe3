/*
 * Holds a container, signature rectangle size, row spacing and direction enums for automatic
 * placement.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPki.CommonApi {
	public class PadesVisualAutoPositioningModel {
		public PadesVisualAutoPositioningModel() {}

		public PadesVisualRectangle Container { get; set; }

		public PadesSize SignatureRectangleSize { get; set; }

		public double RowSpacing { get; set; }

		/// <summary>
		/// Non-nullable enums here default to zero when unset.
		/// </summary>
		public AutoPositioningVerticalDirections VerticalDirection { get; set; }

		public AutoPositioningHorizontalDirections HorizontalDirection { get; set; }
	}
}
