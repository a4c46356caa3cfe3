/*
 * Fluent setters for iTextSharp paragraphs: each changes one property or adds chunks and returns
 * the same paragraph so calls can chain. Null chunks are skipped.
 */
namespace iTextSharp.text.pdf;

public static class ParagraphExtensions {
    extension(Paragraph paragraph) {
        public Paragraph Append(params Chunk?[] chunks) {
            foreach (var chunk in chunks) {
                if (paragraph != null && chunk != null) {
                    paragraph.Add(chunk);
                }
            }
            return paragraph;
        }
        public Paragraph WithSpacingBefore(float spacingBefore) {
            paragraph.SpacingBefore = spacingBefore;
            return paragraph;
        }
        public Paragraph WithLeading(float leading) {
            paragraph.Leading = leading;
            return paragraph;
        }
        // This sets the indent of the first line only, while IndentLeft below sets the paragraph's
        // left indentation.
        public Paragraph WithFirstLineIdent(float ident) {
            paragraph.FirstLineIndent = ident;
            return paragraph;
        }
        public Paragraph IndentLeft(float indentation) {
            paragraph.IndentationLeft = indentation;
            return paragraph;
        }
        // Center and Justify both write the same Alignment property, so whichever is called last
        // takes effect.
        public Paragraph Center() {
            paragraph.Alignment = Element.ALIGN_CENTER;
            return paragraph;
        }
        public Paragraph Justify() {
            paragraph.Alignment = Element.ALIGN_JUSTIFIED;
            return paragraph;
        }
    }
}
