namespace Melsano.Pki.Pades.Valdeza {
	/// <summary>
	/// The PDF/A facts of the open document, each found on first use.
	/// </summary>
	internal partial class ValdezaPdfHandler {

		internal PdfAStandards? GetPdfAStandard() {
			return pdfAStandard.IsLoaded ? pdfAStandard.Value : (pdfAStandard.Value = discoverPdfAStandard());
		}

		internal bool GetHasIccProfile() {
			return hasIccProfile.IsLoaded ? hasIccProfile.Value : (hasIccProfile.Value = discoverHasIccProfile());
		}
	}
}
