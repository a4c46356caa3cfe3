/*
 * Adds the non-null elements to a table cell and returns the cell so calls can chain.
 */
namespace iTextSharp.text.pdf;

public static class PdfPCellExtensions {
    extension(PdfPCell cell) {
        public PdfPCell Append(params IElement?[] elements) {
            foreach (var element in elements) {
                if (element != null) {
                    cell.AddElement(element);
                }
            }
            return cell;
        }
    }
}
