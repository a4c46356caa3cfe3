/*
 * Fluent helpers for an iTextSharp Document: each one adds content or runs an action, then returns
 * the same document so calls chain. Null elements are skipped on every append path.
 */
namespace iTextSharp.text.pdf
{
    public static class DocumentExtensions
    {
        public static Document Append(this Document document, params IElement[] elements)
        {
            return AppendRange(document, elements);
        }

        /// <summary>
        /// Appends a group of elements (a title with its separators) and then the others.
        /// </summary>
        public static Document Append(this Document document, IElement[] first, IElement second, params IElement[] elements)
        {
            // Elements are added in order: those in first, then second, then the rest. A null
            // first array throws in the loop.
            return AppendRange(AppendRange(document, first).Append(second), elements);
        }

        public static Document AppendRange(this Document document, IEnumerable<IElement> elements)
        {
            foreach (var element in elements)
                if (element != null)
                    document.Add(element);

            return document;
        }

        public static Document AddNewPage(this Document document)
        {
            // The result of NewPage is discarded; the document is returned either way.
            document.NewPage();
            return document;
        }

        public static Document Then(this Document document, Action<Document> action)
        {
            action(document);
            return document;
        }
    }
}
