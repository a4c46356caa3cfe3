using System.Drawing;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Defines how to display signatures in a PDF document
	/// </summary>
	public class PadesVisualRepresentation2 {

		/// <summary>
		/// Gets or sets the visual representation of this signature. The size of the graphical
		/// object after scaling must fit in the footnote area, otherwise an exception will be
		/// raised when trying to apply the signature with this representation.
		/// </summary>
		/// <remarks>
		/// This can be null, if you want only a graphical object to be drawn.
		/// </remarks>
		public PadesVisualText Text { get; set; }

		/// <summary>
		/// Gets or sets the visual representation of this signature. The size of the graphical
		/// object after scaling must fit in the footnote area, otherwise an exception will be
		/// raised when trying to apply the signature with this representation.
		/// </summary>
		public PadesVisualImage Image { get; set; }

		/// <summary>
		/// Gets or sets the position in which the visual representation will be placed in the
		/// document. You can also construct a position manually in order to be fully accurate
		/// with its positioning.
		/// </summary>
		public PadesVisualPositioning Position { get; set; }

		/// <summary>
		/// <para>
		/// Gets or sets the background color for the visual representation. If the
		/// visual representation size is not large enough, the signature rectangle will
		/// be enlarged to accommodate it and this background color will be used to paint
		/// the background.
		/// </para>
		/// <para>
		/// Default value is transparent (no background).
		/// </para>
		/// </summary>
		public Color BackgroundColor { get; set; } = Color.Transparent;
	}
}
