/*
 * Adds an element to a list item and returns the item so calls can chain.
 */
namespace iTextSharp.text.pdf;

public static class ListItemExtensions {
    extension(ListItem listItem) {
        public ListItem Append(IElement element) {
            listItem.Add(element);
            return listItem;
        }
    }
}
