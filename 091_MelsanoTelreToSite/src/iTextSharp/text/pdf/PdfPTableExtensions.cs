/*
 * Fluent helpers for iTextSharp tables that add the non-null cells and return the same table.
 */
namespace iTextSharp.text.pdf;

public static class PdfPTableExtensions {
    extension(PdfPTable table) {
        public PdfPTable Append(params PdfPCell?[] cells) {
            foreach (var cell in cells) {
                if (cell != null) {
                    table.AddCell(cell);
                }
            }
            return table;
        }
        // Runs any action on the table and returns the table, so a chain can go on.
        public PdfPTable Then(Action<PdfPTable> action) {
            action(table);
            return table;
        }
    }
}
