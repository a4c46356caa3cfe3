namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Configuration for the document marks inserted when the user's browser, instead of the Policy Server, generates the signed document
	/// </summary>
	public class HealthDocumentConfig
	{
		/// <summary>
		/// Reduces the height of the document page, freeing the bottom part of the document for the document code and page number marks
		/// </summary>
		public double HeightReductionCentimeters { get; set; } = 1.8;
		
		/// <summary>
		/// Gets or sets if the note is disabled
		/// </summary>
		public bool DisableNote { get; set; }

		/// <summary>
		/// Space between the bottom of the document and the bottom of the inserted marks
		/// </summary>
		public double MarginBottomCentimeters { get; set; } = 0.5;

		/// <summary>
		/// Space between the left edge of the document and the left edge of the inserted QR Code
		/// </summary>
		public double QrCodeLeadingCentimeters { get; set; } = 1.5;

		/// <summary>
		/// Size of the generated qr code image, which is displayed with a transparent border to reach this size
		/// </summary>
		public double QrCodeWidthCentimeters { get; set; } = 2.2;

		/// <summary>
		/// Height of the inserted bar, which must match the size required to fit the text and the qr code
		/// </summary>
		public double QrCodeHeightCentimeters { get; set; } = 1.8;

		/// <summary>
		/// Size of the page mark text (originally 10px, converted to hundredths of a centimeter)
		/// </summary>
		public double FontSize { get; set; } = 10;

		/// <summary>
		/// Space between the left edge of the document and the left edge of the author text
		/// </summary>
		public double MessageLeadingCentimeters { get; set; } = 3.6;

		/// <summary>
		/// Space between the right edge of the document and the right edge of the document code mark
		/// </summary>
		public double MessageTrailingCentimeters { get; set; } = 1.5;

		/// <summary>
		/// Height of the mark block that the page mark text must fit into
		/// </summary>
		public double MessageHeightCentimeters { get; set; } = 1.8;

		/// <summary>
		/// Distance from the top of the mark block down to the first line of the page mark text
		/// </summary>
		public double MessageVerticalOffsetCentimeters { get; set; } = 0.15;
	}
}
