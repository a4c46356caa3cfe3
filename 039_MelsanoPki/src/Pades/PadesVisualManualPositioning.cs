namespace Melsano.Pki.Pades {

	/// <summary>
	/// Represents a manual positioning of the signature
	/// </summary>
	public class PadesVisualManualPositioning : PadesVisualPositioning {

		/// <summary>
		/// Gets or sets the rectangle of the signature
		/// </summary>
		public PadesVisualRectangle SignatureRectangle { get; set; }
	}
}
