/*
 * Adds each non-null element to a table cell using AddElement and returns the cell for chaining.
 */
namespace iTextSharp.text.pdf
{
    public static class PdfPCellExtensions
    {
        public static PdfPCell Append(this PdfPCell cell, params IElement[] elements)
        {
            foreach (var element in elements)
                if (element != null)
                    cell.AddElement(element);

            return cell;
        }
    }
}
