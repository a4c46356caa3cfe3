namespace Melsano.Pki.Pdf {
	/// <remarks>
	/// Enumeration values are also defined in iTextSharp.text.Font and are suitable
	/// for passing to the iTextSharp.text.Font constructors.
	/// </remarks>
	[System.Flags]
	public enum PdfTextStyle  {
		/// <summary>
		/// Styles are bits, so Bold | Italic gives 3.
		/// </summary>
		Normal = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		/// <summary>
		/// The text is a link to itself (a URI): written underlined, with the link on it. Not a
		/// font style, so it is taken out before the style goes to the font.
		/// </summary>
		Link = 16
	}
}
