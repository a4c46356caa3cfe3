/*
 * Tests how DocxService handles Word templates, using small documents built in memory. The docx
 * helper writes each given string as its own run in a single paragraph, so a key can be split
 * across runs. ReadFieldKeys and ReplaceKeysWithValues are called on the same stream, rewound
 * between the calls, and the filled result is opened again so its text can be compared.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Error;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Word templates as the site's DocxService fills them: keys are read from a paragraph's joined
/// text (a key Word split over runs included), known keys take their values without braces,
/// unknown keys stay as written; a file that is no Word document is refused.
/// </summary>
public class SiteTemplateTests
{
    /// <summary>
    /// Space is set to Preserve so that blanks at the edges of a run survive. The stream is rewound
    /// only after the package is closed, so callers read a complete document from the start.
    /// </summary>
    private static MemoryStream docx(params string[] runs)
    {
        var stream = new MemoryStream();
        using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var main = document.AddMainDocumentPart();
            main.Document = new Document(new Body(new Paragraph(runs.Select(r => new Run(new Text(r) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })))));
        }
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void TemplateKeysAreReadAndFilledAcrossRuns()
    {
        var localizer = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider().GetRequiredService<IStringLocalizer<ErrorModelResource>>();
        var service = new DocxService(new ExceptionBuilder(localizer));
        // '{Na' and 'me}' are separate runs, so the Name key is found only when the runs are
        // joined.
        using var template = docx("Hi {Na", "me}, see {Unknown} in {City}.");

        // Keys come back without braces. Order makes the check independent of the order in which
        // they are found.
        Assert.Equal(["City", "Name", "Unknown"], service.ReadFieldKeys(template).Order().ToArray());

        // The stream is rewound so that the second call reads the template from the start.
        template.Position = 0;
        // The value of Name contains '{City}', but the expected text is 'Ann City'. Braces in a
        // value are dropped, and the value is not scanned again for keys, so City inside it is not
        // replaced with Rio.
        using var filled = service.ReplaceKeysWithValues(template, new() { ["Name"] = "Ann {City}", ["City"] = "Rio" });
        using var result = WordprocessingDocument.Open(filled, false);
        Assert.Equal("Hi Ann City, see {Unknown} in Rio.", result.MainDocumentPart!.Document.Body!.InnerText);

        // Three bytes that form no Word package are refused with InvalidParameterFileInvalid,
        // carried on an ApiException.
        var refused = Assert.Throws<ApiException>(() => service.ReadFieldKeys(new MemoryStream([1, 2, 3])));
        Assert.Equal(ErrorCodes.InvalidParameterFileInvalid, refused.ErrorCode);
    }

    [Fact]
    public void KeysAfterAnEmptyValueAreFilled()
    {
        var localizer = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider().GetRequiredService<IStringLocalizer<ErrorModelResource>>();
        var service = new DocxService(new ExceptionBuilder(localizer));
        // Title is filled with an empty string. The City key right after it must still be found,
        // and both of its occurrences filled.
        using var template = docx("Hi {Name}, ", "{Title}{City} and {City}.");

        using var filled = service.ReplaceKeysWithValues(template, new() { ["Name"] = "Ann", ["Title"] = "", ["City"] = "Rio" });
        using var result = WordprocessingDocument.Open(filled, false);
        Assert.Equal("Hi Ann, Rio and Rio.", result.MainDocumentPart!.Document.Body!.InnerText);
    }
}
