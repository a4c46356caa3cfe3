/*
 * Builds small A4 PDFs in memory with iTextSharp, one paragraph per page, and checks that
 * PdfTextAnchorFinder returns, for each usable anchor, the page and position of each match.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Signer.Site.Classes.Pdfs;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Anchored marks: the site finds anchor texts in an uploaded PDF to place marks on them.
/// </summary>
public class SitePdfTests
{
    /// <summary>
    /// Each argument becomes one page, because a new page is started only before the second and
    /// later paragraphs.
    /// </summary>
    private static MemoryStream pdfWith(params string[] pages)
    {
        var output = new MemoryStream();
        var document = new Document(PageSize.A4);
        var writer = PdfWriter.GetInstance(document, output);
        // Keeps the MemoryStream open after document.Close, so it can be rewound and read.
        writer.CloseStream = false;
        document.Open();
        for (var i = 0; i < pages.Length; i++)
        {
            if (i > 0) document.NewPage();
            document.Add(new Paragraph(pages[i]));
        }
        document.Close();
        output.Position = 0;
        return output;
    }

    [Fact]
    public void AnchorIsFoundOnItsPageIgnoringSpacesAndCase()
    {
        using var pdf = pdfWith("Contract text", "Please sign here: {{Signer 1}}");
        var anchor = new PdfTextAnchor("{{signer 1}}", CaseSensitive: false);
        var strict = new PdfTextAnchor("{{signer 1}}", CaseSensitive: true);

        // The page text is "{{Signer 1}}", so only the case-insensitive anchor matches it.
        var found = PdfTextAnchorFinder.Find(pdf, [anchor, strict, new PdfTextAnchor(" ", false)]);

        Assert.Equal(2, found.Count); // the all-space anchor is dropped
        var occurrence = Assert.Single(found[anchor]);
        Assert.Equal(2, occurrence.PageNumber);
        Assert.True(occurrence.TopLeftX > 0 && occurrence.TopLeftY > 0 && occurrence.Width > 0);
        Assert.True(occurrence.TopLeftY < occurrence.PageHeight / 2); // near the top of the page
        // An anchor with no match still has a key in the result, holding an empty list.
        Assert.Empty(found[strict]);
    }
}
