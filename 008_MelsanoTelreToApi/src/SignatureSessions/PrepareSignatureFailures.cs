namespace Melsano.TelreTo.Api.SignatureSessions
{
	/// <summary>
	///     Possible failures in a PAdES signature operation.
	/// </summary>
	public enum PrepareSignatureFailures
	{
		/// <summary>
		///     The PDF is already signed. 
		///		It is only possible to sign a PDF if there are no other signatures on it, and it does not contain document timestamps or certification (author) signatures.
		/// </summary>
		PdfAlreadySigned = 1,
		/// <summary>
		///     The PDF is corrupted.
		/// </summary>
		CorruptedPdf = 2
	}

}
