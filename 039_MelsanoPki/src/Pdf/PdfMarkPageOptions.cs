namespace Melsano.Pki.Pdf {
	/// <summary>
	/// SinglePageFromEnd counts the page from the last one.
	/// </summary>
	public enum PdfMarkPageOptions {
		AllPages = 0,
		SinglePage = 1,
		SinglePageFromEnd = 2,
		NewPage = 3,
		// Names other versions of the SDK give.
		All = AllPages,
		EveryPage = AllPages,
		JustInThisPage = SinglePage,
		GivenPage = SinglePage,
	}
}
