/*
 * Adds one element to a ListItem and returns the item for chaining; null elements are not filtered
 * out.
 */
namespace iTextSharp.text.pdf
{
    public static class ListItemExtensions
    {
        public static ListItem Append(this ListItem listItem, IElement element)
        {
            listItem.Add(element);

            return listItem;
        }
    }
}
