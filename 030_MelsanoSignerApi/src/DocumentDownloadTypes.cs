namespace Melsano.Signer.Api
{
    /// <summary>
    /// Specifies the types of downloads available in the endpoint documents.
    /// </summary>
    public enum DocumentDownloadTypes
    {
        /// <summary>
		/// Original content file.
        /// </summary>
        Original = 0,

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

        /// <summary>
        /// No file (e.g. nothing to attach).
        /// </summary>
        None,

        // Members the site uses that this version lacked (appended).
        MarksInDocument,
        OriginalWithSignatureMarks,
        Print,
        Printable,
        SignaturesAppended,
        WithSignatures,
        // Names the site's newer code uses for the same downloads.
        PrinterFriendly = PrinterFriendlyVersion,
        Signed = Signatures,
        Cms = Signatures,
        RubricSigningTags = SigningTags
    }
}
