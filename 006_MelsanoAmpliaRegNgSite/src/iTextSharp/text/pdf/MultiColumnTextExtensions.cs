/*
 * Chaining helpers for iTextSharp MultiColumnText. They add elements, or items turned into
 * elements by a converter, and return the same object. Null items are skipped before conversion,
 * so the converter never sees null.
 */
namespace iTextSharp.text.pdf
{
    public static class MultiColumnTextExtensions
    {
        public static MultiColumnText Append(this MultiColumnText multiColumnText, params IElement[] elements)
        {
            foreach (var element in elements)
                if (element != null)
                    multiColumnText.AddElement(element);

            return multiColumnText;
        }

        /// <summary>
        /// For example, the items (a, null, b) call the converter twice and add two elements.
        /// </summary>
        public static MultiColumnText AppendConverting<T>(this MultiColumnText multiColumnText, Func<T, IElement> converter, params T[] items)
        {
            foreach (var item in items)
                if (item != null)
                    multiColumnText.AddElement(converter(item));

            return multiColumnText;
        }

        /// <summary>
        /// The same with the items first, as the document generators call it.
        /// </summary>
        public static MultiColumnText AppendConverting<T>(this MultiColumnText multiColumnText, IEnumerable<T> items, Func<T, IElement> converter)
            => AppendConverting(multiColumnText, converter, items.ToArray());

        public static MultiColumnText Then(this MultiColumnText multiColumnText, Action<MultiColumnText> action)
        {
            action(multiColumnText);
            return multiColumnText;
        }
    }
}
