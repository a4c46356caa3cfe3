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
		Underline = 4
	}
}
