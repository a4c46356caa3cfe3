namespace Melsano.Pki.Pades {
	/// <summary>
	/// Represents an image to be drawn in the visual representation of the signature.
	/// </summary>
	public class PadesVisualImage {

		/// <summary>
		/// Gets or sets the image content
		/// </summary>
		public byte[] Content { get; set; }

		/// <summary>
		/// Gets or sets the opacity to apply to the image.
		/// 
		/// The value must be between 0.0 and 1.0 (0% to 100%).
		/// Default is 1.0 (100%).
		/// </summary>
		public double? Opacity { get; set; }

		/// <summary>
		/// Gets or sets the horizontal alignment of the image in the signature rectangle
		/// </summary>
		public PadesHorizontalAlign HorizontalAlign { get; set; }

		/// <summary>
		/// Gets or sets the vertical alignment of the image in the signature rectangle
		/// </summary>
		public PadesVerticalAlign VerticalAlign { get; set; }
	}
}
