namespace Melsano.Signer.Api
{
    /// <summary>
    /// Types of document download to request via ticket.
    /// </summary>
    public enum DocumentTicketType
    {
        /// <summary>
        /// Original content file.
        /// </summary>
        Original,
        /// <summary>
        /// Printer friendly version of a document.
        /// </summary>
        PrinterFriendlyVersion,
        /// <summary>
        /// Consolidated certificate of all file signatures.
        /// </summary>
        Signatures,
        /// <summary>
		/// Original content file with user markups.
        /// </summary>
        OriginalWithMarks,
        /// <summary>
        /// Signing tags page cut.
        /// </summary>
        SigningTags,
        /// <summary>
        /// User decorations cut.
        /// </summary>
        SignatureMarks,
        /// <summary>
        /// File that contains the summary of all decorations made in the document (signature marks and signing tags).
        /// </summary>
        SignaturesManifest,
        // Members the site uses that this version lacked (appended).
        Download,
        MarksInDocument,
        PrintVersion,
        PrinterFriendly,
        Signed
    }
}
