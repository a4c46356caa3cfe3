namespace Melsano.Pki.Pades {
	/// <summary>
	/// Represents the size of the signature rectangle
	/// </summary>
	public class PadesVisualRectangle {

		/// <summary>
		/// Gets or sets the left coordinate of the signature rectangle (required)
		/// </summary>
		public double? Left { get; set; }

		/// <summary>
		/// Gets or sets the top coordinate of the signature rectangle (required)
		/// </summary>
		public double? Top { get; set; }

		/// <summary>
		/// Gets or sets the right coordinate of the signature rectangle (optional)
		/// </summary>
		public double? Right { get; set; }

		/// <summary>
		/// Gets or sets the bottom coordinate of the signature rectangle (exclusive with Height)
		/// </summary>
		public double? Bottom { get; set; }

		/// <summary>
		/// Gets or sets the width of the signature rectangle (optional)
		/// </summary>
		public double? Width { get; set; }

		/// <summary>
		/// Gets or sets the height of the signature rectangle (exclusive with Bottom)
		/// </summary>
		public double? Height { get; set; }
	}
}
