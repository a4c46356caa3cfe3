namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// What a text takes where a mark would write it (<see cref="PdfMarker.ComputeRequiredArea"/>).
    /// </summary>
    public class PdfTextArea
    {
        /// <summary>
        /// The number of lines the text is broken into at its width.
        /// </summary>
        public int Lines { get; set; }
    }
}
