/*
 * Fluent helpers for iTextSharp documents and table cells that return the same instance so calls
 * can chain. Null elements are skipped rather than added.
 */
namespace iTextSharp.text.pdf;

public static class DocumentExtensions {
    extension(Document document) {
        // Both forms share AppendRange, so the params version also skips nulls.
        public Document Append(params IElement?[] elements) => document.AppendRange(elements);
        public Document AppendRange(IEnumerable<IElement?> elements) {
            foreach (var element in elements) {
                if (element != null) {
                    document.Add(element);
                }
            }
            return document;
        }
        public Document AddNewPage() {
            document.NewPage();
            return document;
        }
        // Runs any action in the middle of a chain and then continues it with the same document.
        public Document Then(Action<Document> action) {
            action(document);
            return document;
        }
    }
    extension(PdfPCell cell) {
        public PdfPCell Then(Action<PdfPCell> action) {
            action(cell);
            return cell;
        }
    }
}
