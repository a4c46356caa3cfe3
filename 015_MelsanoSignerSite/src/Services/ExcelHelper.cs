/*
 * Sets each used column's width from the longest text line in its first hundred rows at most,
 * scaled by 1.2, with a floor of 20 and a cap of 255.
 */
using OfficeOpenXml;

namespace Melsano.Signer.Site.Services
{
    public static class ExcelHelper
    {
        public static void AutoFitColumns(ExcelWorksheet ws)
        {
            // An empty sheet has a null Dimension, and then no widths change.
            if (ws.Dimension is not null)
            {
                for (int col = ws.Dimension.Start.Column; col <= ws.Dimension.End.Column; col++)
                {
                    int maxChars = 0;
                    int rowsToCheck = Math.Min(ws.Dimension.Rows, 100);
                    for (int row = ws.Dimension.Start.Row; row < ws.Dimension.Start.Row + rowsToCheck; row++)
                    {
                        string cellText = ws.Cells[row, col].Text;
                        if (!string.IsNullOrWhiteSpace(cellText))
                        {
                            // Splitting on newlines measures a multi-line cell by its longest
                            // line.
                            var lines = cellText.Split('\n');
                            foreach (var line in lines)
                            {
                                maxChars = Math.Max(maxChars, line.Length);
                            }
                        }
                    }
                    // A longest line of 30 characters gives 36, 10 characters gives 12 and is
                    // raised to 20, and 300 characters gives 360 and is capped at 255.
                    double calculatedWidth = Math.Max(maxChars * 1.2, 20); // Minimum 20 characters
                    ws.Column(col).Width = Math.Min(calculatedWidth, 255); // Excel max is ~255
                }
            }
        }

    }
}
