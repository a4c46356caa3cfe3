namespace Melsano.Pki.Pdf {
	// DEV: IMPORTANT! Values here correspond to PDF internals
	// and MUST NOT be changed.
	public enum PdfFormFieldTypes {
		/// <summary>
		/// Zero is reserved for fields whose type is not recognised.
		/// </summary>
		Unknown = 0,
		Text = 1,
		Choice = 2,
		Button = 3
	}
}
