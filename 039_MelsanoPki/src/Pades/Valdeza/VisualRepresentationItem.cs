using iTextSharp.text;

namespace Melsano.Pki.Pades.Valdeza {
	/// <summary>
	/// Position of a signature stamp: which signature, field, page and rectangle.
	/// </summary>
	internal class VisualRepresentationItem {
		/// <summary>
		/// Gets or sets the SignatureIndex property.
		/// Defines the signature index of the visual representation.
		/// </summary>
		public int SignatureIndex { get; set; }

		/// <summary>
		/// Gets or sets the SignatureFieldName property.
		/// Defines the signature field name of the visual representation.
		/// </summary>
		public string SignatureFieldName { get; set; }

		/// <summary>
		/// Gets or sets the PageNumber property.
		/// Defines the page index of the visual representation.
		/// </summary>
		public int PageNumber { get; set; }

		/// <summary>
		/// Gets or sets the Rectangle property.
		/// Defines the rectangle of the visual representation.
		/// </summary>
		public Rectangle Rectangle { get; set; }
	}
}
