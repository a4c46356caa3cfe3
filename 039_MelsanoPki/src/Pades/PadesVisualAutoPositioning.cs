namespace Melsano.Pki.Pades {
	/// <summary>
	/// Specifies automatic positioning of the signature to be applied
	/// </summary>
	public class PadesVisualAutoPositioning : PadesVisualPositioning {

		/// <summary>
		/// Gets or sets the horizontal direction of the automatic positioning
		/// </summary>
		public AutoPositioningHorizontalDirections HorizontalDirection { get; set; }

		/// <summary>
		/// Gets or sets the vertical direction of the automatic positioning
		/// </summary>
		public AutoPositioningVerticalDirections VerticalDirection { get; set; }

		/// <summary>
		/// Gets or sets the container for the autopositioned signature rectangles
		/// </summary>
		public PadesVisualRectangle Container { get; set; }

		/// <summary>
		/// Gets or sets the spacing between rows of signatures
		/// </summary>
		public double RowSpacing { get; set; }

		/// <summary>
		/// Gets or sets the size of each signature rectangle
		/// </summary>
		public PadesSize SignatureRectangleSize { get; set; }

		/// <summary>
		/// A page number of -1 is passed through unchanged. The container is 1 cm from the left,
		/// right and bottom edges, and its height fits the requested rows, for example 2 rows give
		/// 2*1.8 + 1*0.3 = 3.9 cm.
		/// </summary>
		public static PadesVisualAutoPositioning GetFootnote(int pageNumber = -1, int rows = 1) {
			var position = new PadesVisualAutoPositioning();
			position.MeasurementUnits = PadesMeasurementUnits.Centimeters;
			position.PageNumber = pageNumber;
			position.Container = new PadesVisualRectangle();
			position.Container.Left = 1;
			position.Container.Right = 1;
			position.Container.Bottom = 1;
			// With zero rows, this gives a negative height: -0.3.
			position.Container.Height = rows * 1.8 + (rows - 1) * 0.3;
			position.SignatureRectangleSize = new PadesSize(4.2, 1.8);
			position.RowSpacing = 0.3;
			return position;
		}

		/// <summary>
		/// Page number 0 is used here. The container has 1 cm margins on all four sides and no
		/// fixed height, so rows fill the page.
		/// </summary>
		public static PadesVisualAutoPositioning GetNewPage() {
			var position = new PadesVisualAutoPositioning();
			position.MeasurementUnits = PadesMeasurementUnits.Centimeters;
			position.PageNumber = 0;
			position.Container = new PadesVisualRectangle();
			position.Container.Left = 1;
			position.Container.Right = 1;
			position.Container.Bottom = 1;
			position.Container.Top = 1;
			position.SignatureRectangleSize = new PadesSize(4.2, 1.8);
			position.RowSpacing = 0.3;
			return position;
		}
	}
}
