/*
 * Fluent helpers for iTextSharp multi-column text that add elements and return the same instance,
 * skipping null elements or items.
 */
namespace iTextSharp.text.pdf;

public static class MultiColumnTextExtensions {
    extension(MultiColumnText multiColumnText) {
        public MultiColumnText Append(params IElement?[] elements) {
            foreach (var element in elements) {
                if (element != null) {
                    multiColumnText.AddElement(element);
                }
            }
            return multiColumnText;
        }
        // The converter is called only for non-null items; for example, items (a, null, b) add two
        // converted elements.
        public MultiColumnText AppendConverting<T>(Func<T, IElement> converter, params T?[] items) {
            foreach (var item in items) {
                if (item != null) {
                    multiColumnText.AddElement(converter(item));
                }
            }
            return multiColumnText;
        }
        // Lets any action run mid-chain while still returning the same object.
        public MultiColumnText Then(Action<MultiColumnText> action) {
            action(multiColumnText);
            return multiColumnText;
        }
    }
}
