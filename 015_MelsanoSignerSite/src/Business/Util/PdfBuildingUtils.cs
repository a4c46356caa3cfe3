/*
 * Layout helpers for building the PDF report with iTextSharp. Tables have twelve columns, and each
 * helper adds cells whose colspans a caller combines to fill rows, with fonts drawn from
 * FontFactory.
 */
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Classes.Pdfs;

/// <summary>
/// The PDF documents report's layout (ReportService): twelve-column tables of labelled values,
/// titles and headers, in Helvetica.
/// </summary>
public static class PdfBuildingUtils
{
    /// <summary>
    /// Colspans in a row should add up to this; for example, two labelled values of 6 fill one row.
    /// </summary>
    public const int Columns = 12;

    /// <summary>
    /// Each access calls FontFactory again, so callers get a new font every time.
    /// </summary>
    public static Font HelveticaTitle => FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 14);
    public static Font HelveticaBold => FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 9);
    public static Font Helvetica => FontFactory.GetFont(FontFactory.HELVETICA, 9);

    /// <summary>
    /// A full-width table of twelve equal columns (each of the given relative width).
    /// </summary>
    public static PdfPTable GetInitializedTable(float relativeWidth = 1, bool addSpaceAfter = true)
    {
        // Every column gets the same weight, so the columns are equal whatever relativeWidth is.
        // The spacing after the table is 12 points or none.
        return new PdfPTable(Enumerable.Repeat(relativeWidth, Columns).ToArray())
        {
            WidthPercentage = 100,
            SpacingAfter = addSpaceAfter ? 12 : 0,
        };
    }

    public static void AddTitleRow(this PdfPTable table, string title)
        => table.AddCell(new PdfPCell(new Phrase(title, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 11))) { Colspan = Columns, Border = Rectangle.NO_BORDER, PaddingBottom = 4 });

    /// <summary>
    /// "Label: text" over the given columns, with the given border.
    /// </summary>
    public static void AddTextWithLabel(this PdfPTable table, string label, string text, int colspan, int border)
    {
        // A null text shows as an empty value after the label.
        var phrase = new Phrase { new Chunk(label + ": ", HelveticaBold), new Chunk(text ?? "", Helvetica) };
        table.AddCell(new PdfPCell(phrase) { Colspan = colspan, Border = border, PaddingBottom = 3 });
    }

    public static void AddHeader(this PdfPTable table, string text, int colspan)
        => table.AddCell(new PdfPCell(new Phrase(text, HelveticaBold)) { Colspan = colspan, Border = Rectangle.BOTTOM_BORDER, PaddingBottom = 3 });

    public static void AddText(this PdfPTable table, string text, int colspan)
        => table.AddCell(new PdfPCell(new Phrase(text ?? "", Helvetica)) { Colspan = colspan, Border = Rectangle.NO_BORDER, PaddingBottom = 3 });

    /// <summary>
    /// A 4-point-high blank row across all twelve columns, used as a small gap.
    /// </summary>
    public static void AddNewSmallLine(this PdfPTable table)
        => table.AddCell(new PdfPCell(new Phrase(" ", FontFactory.GetFont(FontFactory.HELVETICA, 4))) { Colspan = Columns, Border = Rectangle.NO_BORDER, FixedHeight = 4 });

    public static void AddNewLine(this Document document) => document.Add(new Paragraph(" "));
}

public static class PdfExtensions
{
    /// <summary>
    /// 2.54 cm per inch and 72 points per inch; for example, 2.54 cm gives 72 points and 1 cm about
    /// 28.35.
    /// </summary>
    public static float CentimetersToPoints(float centimeters) => centimeters / 2.54f * 72f;
}
