namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <summary>
    /// A text to find in a PDF (written from its callers: the anchor finder matches NormalizedText,
    /// the text with all whitespace removed, against page text likewise stripped).
    /// </summary>
    public record PdfTextAnchor(string Text, bool CaseSensitive)
    {
        public string NormalizedText { get; } = RemoveWhitespace(Text);

        public static string RemoveWhitespace(string text)
            => text == null ? null : string.Concat(text.Where(c => !char.IsWhiteSpace(c)));

        /// <summary>
        /// Two anchors overlap when one's text is found inside the other's, as the anchor finder
        /// looks for it (whitespace removed; ignoring case unless both anchors are case-sensitive),
        /// so an occurrence of one is also an occurrence of the other.
        /// </summary>
        public bool Overlaps(PdfTextAnchor other)
        {
            if (string.IsNullOrEmpty(NormalizedText) || string.IsNullOrEmpty(other?.NormalizedText))
                return false;
            var comparison = CaseSensitive && other.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return NormalizedText.Contains(other.NormalizedText, comparison) || other.NormalizedText.Contains(NormalizedText, comparison);
        }
    }

    /// <summary>
    /// Where an anchor was found: its box relative to the page's upper-left corner (y growing
    /// downwards) and the page size, in points.
    /// </summary>
    public record PdfTextAnchorOccurrence(int PageNumber, double TopLeftX, double TopLeftY, double Width, double Height, double PageWidth, double PageHeight);
}

namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <summary>
    /// A pattern match in page text: the regex match (on whitespace-free text), the text as drawn
    /// and where it lies.
    /// </summary>
    public record PdfTextPatternMatch(System.Text.RegularExpressions.Match Match, string Text, PdfTextAnchorOccurrence Occurrence);
}
