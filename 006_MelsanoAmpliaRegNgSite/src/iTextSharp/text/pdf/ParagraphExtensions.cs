/*
 * Fluent setters for an iTextSharp Paragraph. Each one sets a single layout property (spacing
 * before, leading, first-line indent, left indent or alignment) and returns the same paragraph for
 * chaining. Spacing, leading and indents are measured in PDF points.
 */
namespace iTextSharp.text.pdf
{
    public static class ParagraphExtensions
    {
        public static Paragraph Append(this Paragraph paragraph, params Chunk[] chunks)
        {
            foreach (var chunk in chunks)
                if (paragraph != null)
                    paragraph.Add(chunk);

            return paragraph;
        }

        public static Paragraph WithSpacingBefore(this Paragraph paragraph, float spacingBefore)
        {
            paragraph.SpacingBefore = spacingBefore;

            return paragraph;
        }

        public static Paragraph WithLeading(this Paragraph paragraph, float leading)
        {
            paragraph.Leading = leading;

            return paragraph;
        }

        public static Paragraph WithFirstLineIdent(this Paragraph paragraph, float ident)
        {
            paragraph.FirstLineIndent = ident;

            return paragraph;
        }

        public static Paragraph IndentLeft(this Paragraph paragraph, float indentation)
        {
            paragraph.IndentationLeft = indentation;

            return paragraph;
        }

        /// <summary>
        /// Center and Justify write the same Alignment property, so whichever runs last decides the
        /// paragraph's alignment.
        /// </summary>
        public static Paragraph Center(this Paragraph paragraph)
        {
            paragraph.Alignment = Element.ALIGN_CENTER;

            return paragraph;
        }

        public static Paragraph Justify(this Paragraph paragraph)
        {
            paragraph.Alignment = Element.ALIGN_JUSTIFIED;

            return paragraph;
        }
    }
}
