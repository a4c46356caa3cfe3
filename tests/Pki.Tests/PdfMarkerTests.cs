/*
 * Checks PdfMarker from start to finish. Each test builds marks, runs the marker over a fresh PDF
 * from PadesTests.NewPdf, then reopens the output with iTextSharp's PdfReader to inspect page
 * count, page sizes, form XObject content and info entries. textMark supplies a mark holding one
 * text element for a given page option. markedText joins the decoded content streams of a page's
 * XObjects, so a test can search them for the drawn string. Marks and metadata are added before
 * WriteMarksToStream, which returns the marked document as a stream.
 */
using iTextSharp.text.pdf;
using Melsano.Pki;
using Melsano.Pki.Exceptions;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;

namespace Pki.Tests;

/// <summary>
/// PDF marks: text written on the chosen pages, a new page, and the refusal to mark signed PDFs.
/// </summary>
public class PdfMarkerTests
{
    /// <summary>
    /// The text is rotated 90 degrees and drawn at half opacity; number goes into PageOptionNumber
    /// and defaults to 0.
    /// </summary>
    private static PdfMark textMark(PdfMarkPageOptions option, int number = 0) => new PdfMark
    {
        PageOption = option,
        PageOptionNumber = number,
        Container = new PadesVisualRectangle { Left = 1, Right = 1, Bottom = 1, Height = 2 },
        Elements = { new PdfMarkText { Texts = { new PdfTextSection { Text = "Hello mark", FontSize = 10 } }, Rotation = PdfMarkRotation.D90, Opacity = 50 } },
    };

    /// <summary>The text drawn in the form XObjects of a page.</summary>
    private static string markedText(PdfReader reader, int page)
    {
        // Either dictionary can be missing on a page without marks; the null-conditional chain
        // then yields null and the method returns an empty string instead of throwing.
        var xobjects = reader.GetPageN(page).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
        // GetStreamBytes returns the filter-decoded bytes of each XObject stream, read as ASCII
        // and joined, so a Contains check finds the text in any of them; the cast expects every
        // entry to be a stream.
        return xobjects == null ? "" : string.Concat(xobjects.Keys.Select(k => System.Text.Encoding.ASCII.GetString(
            PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(xobjects.Get(k))))));
    }

    [Fact]
    public void MarksAreWrittenOnTheChosenPages()
    {
        var marker = new PdfMarker();
        // SinglePageFromEnd with number 0 picks the last existing page: on the two-page input,
        // page 2 is marked and page 1 is not.
        marker.AddMark(textMark(PdfMarkPageOptions.SinglePageFromEnd, 0));
        // NewPage appends a page after the existing ones, so the output has 3 pages and this mark
        // lands on page 3.
        marker.AddMark(textMark(PdfMarkPageOptions.NewPage));
        marker.AddMetadata("Author", "Pki Tests");

        // ToArray copies the returned stream's bytes so PdfReader parses the whole marked
        // document.
        var reader = new PdfReader(marker.WriteMarksToStream(new MemoryStream(PadesTests.NewPdf(2))).ToArray());

        Assert.Equal(3, reader.NumberOfPages);
        Assert.DoesNotContain("Hello mark", markedText(reader, 1));
        Assert.Contains("Hello mark", markedText(reader, 2));
        Assert.Contains("Hello mark", markedText(reader, 3));
        Assert.Equal("Pki Tests", reader.Info["Author"]);
    }

    [Fact]
    public void NewPagesTakeTheTemplateSize()
    {
        // A5 in landscape means the added page's width should be the long side, so the expected
        // tuple swaps iTextSharp's portrait A5 height and width.
        var marker = new PdfMarker { NewPagesTemplate = new PdfPageTemplate { PageSize = PaperSizes.A5, PageOrientation = PageOrientations.Landscape } };
        marker.AddMark(textMark(PdfMarkPageOptions.NewPage));

        var reader = new PdfReader(marker.WriteMarksToStream(new MemoryStream(PadesTests.NewPdf(1))).ToArray());

        // GetPageSizeWithRotation applies the page's rotation, so the check holds whether the size
        // is set by the media box or by a page rotation.
        var added = reader.GetPageSizeWithRotation(2);
        Assert.Equal((iTextSharp.text.PageSize.A5.Height, iTextSharp.text.PageSize.A5.Width), (added.Width, added.Height));
    }

    [Fact]
    public void TextIsMeasuredInLinesAtItsWidthOnTheMarksNewPageOfACustomSize()
    {
        // A custom page of 200 by 300 points; the mark's container keeps a 10-point margin on
        // every side, leaving 180 points of width.
        var marker = new PdfMarker { NewPagesTemplate = new PdfPageTemplate { CustomPageSize = new PadesSize(200, 300) } };
        var mark = new PdfMark
        {
            PageOption = PdfMarkPageOptions.NewPage, MeasurementUnits = PadesMeasurementUnits.PdfPoints,
            Container = new PadesVisualRectangle { Left = 10, Right = 10, Top = 10, Bottom = 10 },
        };
        PdfMarkText text(double right) => new PdfMarkText
        {
            RelativeContainer = new PadesVisualRectangle { Left = 0, Right = right, Top = 0 },
            Texts = { new PdfTextSection { Text = "one two three four five six seven eight nine ten", FontSize = 10 } },
        };
        // CreateContext opens the input for measuring only; it is disposed before the separate
        // write further down.
        using (var context = marker.CreateContext(new MemoryStream(PadesTests.NewPdf(1))))
        {
            // With Right 0 the text is the full 180 points wide and wraps into 2 lines; with Right
            // 120 only 60 points remain and the same ten words need 5 lines.
            Assert.Equal((2, 5), (marker.ComputeRequiredArea(context, mark, text(0)).Lines, marker.ComputeRequiredArea(context, mark, text(120)).Lines));
        }

        // As the caller does: the text's height from its lines.
        var measured = text(0);
        // 24 points: the 2 measured lines at 12 points each for the 10-point font.
        measured.RelativeContainer.Height = 2 * 12;
        mark.Elements.Add(measured);
        marker.AddMark(mark);
        // The added page must keep the template's custom 200 by 300 size even with the measured
        // text placed on it.
        var added = new PdfReader(marker.WriteMarksToStream(new MemoryStream(PadesTests.NewPdf(1))).ToArray()).GetPageSizeWithRotation(2);
        Assert.Equal((200f, 300f), (added.Width, added.Height));
    }

    [Fact]
    public void PageDimensionsInMillimetersAndPercentages()
    {
        using var context = new PdfMarker().CreateContext(new MemoryStream(PadesTests.NewPdf(1)));
        var mm = context.GetPageDimensions(1, PadesMeasurementUnits.Millimeter);
        // Points converted to millimetres give fractional values near 210 by 297, so they are
        // rounded before comparing.
        Assert.Equal((210, 297), ((int)Math.Round(mm.Width), (int)Math.Round(mm.Height)));
        var percent = context.GetPageDimensions(1, PadesMeasurementUnits.Percentage);
        // Percentages are relative to the page itself, so a full page measures 100 by 100.
        Assert.Equal((100d, 100d), ((double)percent.Width, (double)percent.Height));
    }

    [Fact]
    public void PageOutsideTheDocumentIsRefused()
    {
        var marker = new PdfMarker();
        // Number 3 asks for a page the two-page input lacks; the write throws
        // InvalidParameterException instead of adding a page.
        marker.AddMark(textMark(PdfMarkPageOptions.SinglePage, 3));
        Assert.Throws<InvalidParameterException>(() => marker.WriteMarksToStream(new MemoryStream(PadesTests.NewPdf(2))));
    }

    [Fact]
    public void SignedPdfIsMarkedOnlyWhenAllowedAndLosesItsSignature()
    {
        // A PDF signed in a field named Signature1.
        var signed = PadesTests.Sign(PadesTests.NewPdf(), "Signature1");
        var marker = new PdfMarker();
        marker.AddMark(textMark(PdfMarkPageOptions.AllPages));
        // ThrowIfSignedPdf is on by default, so marking the signed input throws
        // SignedPdfToMarkException.
        Assert.Throws<SignedPdfToMarkException>(() => marker.WriteMarksToStream(new MemoryStream(signed)));

        marker.ThrowIfSignedPdf = false;
        var reader = new PdfReader(marker.WriteMarksToStream(new MemoryStream(signed)).ToArray());
        // With the check off, the output is marked but no longer lists any signature names.
        Assert.Empty(reader.AcroFields.GetSignatureNames());
        Assert.Contains("Hello mark", markedText(reader, 1));
    }
}
