/*
 * Sets worksheet column widths from the longest text line found in the first 100 rows of the used
 * range.
 */
using System;
using OfficeOpenXml;

namespace Melsano.Signer.Site.Services
{
    public static class ExcelHelper
    {
        /// <summary>
        /// Auto-fits columns based on the content of the first 100 rows.
        /// </summary>
        /// <param name="ws">The worksheet to adjust.</param>
        public static void AutoFitColumns(ExcelWorksheet ws)
        {
            if (ws.Dimension == null) return;

            for (int curCol = ws.Dimension.Start.Column; curCol <= ws.Dimension.End.Column; curCol++)
            {
                // Caps the scan at 100 rows so large sheets stay cheap; later rows do not affect
                // width.
                int maxRows = Math.Min(ws.Dimension.Rows, 100);
                int maxLength = 0;

                for (int curRow = ws.Dimension.Start.Row; curRow < ws.Dimension.Start.Row + maxRows; curRow++)
                {
                    var text = ws.Cells[curRow, curCol].Text;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // Cells with line breaks are measured by their longest line, not their
                        // total length.
                        foreach (var line in text.Split('\n'))
                        {
                            maxLength = Math.Max(maxLength, line.Length);
                        }
                    }
                }
                // Width is length times 1.2, clamped to 20–255: 10 characters gives 12, raised to
                // 20; 50 gives 60; 300 gives 360, capped at 255.
                ws.Column(curCol).Width = Math.Min(Math.Max(maxLength * 1.2, 20), 255);
            }
        }
    }
}
