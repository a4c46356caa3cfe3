/*
 * Adds the non-null cells to a table in order, or runs an arbitrary action on it, and returns the
 * same table so building calls chain.
 */
namespace iTextSharp.text.pdf
{
    public static class PdfPTableExtensions
    {
        public static PdfPTable Append(this PdfPTable table, params PdfPCell[] cells)
        {
            foreach (var cell in cells)
                if (cell != null)
                    table.AddCell(cell);

            return table;
        }

        public static PdfPTable Then(this PdfPTable table, Action<PdfPTable> action)
        {
            action(table);
            return table;
        }
    }
}
