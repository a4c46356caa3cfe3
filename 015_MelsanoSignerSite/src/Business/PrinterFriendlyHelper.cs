/*
 * Turns a signed file into printable PDFs. The signers are read once, both for a summary stamped
 * on every page and for a separate manifest page. The file's showable PDF is found, either raw or
 * encapsulated in CAdES, and without one only the manifest is returned. Summary placement comes
 * field by field from stored settings, falling back to site config. The marked pages are then
 * joined with the manifest through PdfCopy.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Document = Melsano.Signer.Site.Entities.Document;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Versions of a signed document to print: its pages with a summary of its signers (placed as the organization's
/// printer-friendly settings say, else the site's) followed by a manifest page listing them; or its pages with every
/// mark stamped. A file with no printable PDF (XML) gets the manifest only.
/// </summary>
public class PrinterFriendlyHelper : IPrinterFriendlyHelper
{
    private readonly SignatureService signatureService;
    private readonly DocumentMarkService documentMarkService;
    private readonly PkiMarkHelper pkiMarkHelper;
    private readonly JsonService jsonService;
    private readonly IOptions<PrinterFriendlyConfig> printerFriendlyConfig;
    private readonly IStringLocalizer<PrinterFriendlyHelper> localizer;

    public PrinterFriendlyHelper(SignatureService signatureService, DocumentMarkService documentMarkService, PkiMarkHelper pkiMarkHelper, JsonService jsonService,
        IOptions<PrinterFriendlyConfig> printerFriendlyConfig, IStringLocalizer<PrinterFriendlyHelper> localizer)
    {
        this.signatureService = signatureService;
        this.documentMarkService = documentMarkService;
        this.pkiMarkHelper = pkiMarkHelper;
        this.jsonService = jsonService;
        this.printerFriendlyConfig = printerFriendlyConfig;
        this.localizer = localizer;
    }

    public async Task<MemoryStream> GeneratePrinterFriendlyVersionAsync(MemoryStream signedFile, string mimeType, string key, string printerFriendlySettingsStorageId = null, Document document = null, bool generateManifestOnly = false, ExternalFileDto externalFile = null)
    {
        // The stream is rewound before the signers are read. With no document, flow actions,
        // signature type and security context are null and CAdES is not forced.
        var signers = await signatureService.GetSignersAsync(signedFile.SeekBegin(), mimeType, false, document?.FlowActions, document?.ForceCadesSignature ?? false, false, document?.SignatureType, document?.SecurityContextId);
        // Each line reads "Signed: Name (identifier) on time" with localized words. The identifier
        // part is left out when it is empty, and the time part when it is null; the time uses the
        // short "g" format.
        var lines = signers.ConvertAll(s => $"{localizer["Signed"]}: {s.SubjectName}{(string.IsNullOrEmpty(s.Identifier) ? "" : $" ({s.Identifier})")}{(s.SigningTime == null ? "" : $" {localizer["on"]} {s.SigningTime:g}")}");
        var manifest = buildManifest(key, lines);

        var printable = getPrintablePdf(signedFile, mimeType);
        // An XML file, or a file whose content is not a PDF, gets only the manifest.
        if (generateManifestOnly || printable == null)
            return manifest;

        // The summary box on every page: by the organization's settings, else the site's.
        BasePrinterFriendlyConfig defaults = printerFriendlyConfig.Value;
        // Settings are loaded only when a storage id is given. Each value then falls back on its
        // own, so a stored object with some fields null mixes organization and site values.
        var settings = string.IsNullOrEmpty(printerFriendlySettingsStorageId) ? null : await jsonService.GetPrinterFriendlySettingsAsync(printerFriendlySettingsStorageId);
        var showRight = settings?.ShowSummaryRight ?? defaults.ShowSummaryRight;
        var height = settings?.SummaryHeightCentimeters ?? defaults.SummaryHeightCentimeters;
        var leading = settings?.SummaryLeadingCentimeters ?? defaults.SummaryLeadingCentimeters;
        var trailing = settings?.SummaryTrailingCentimeters ?? defaults.SummaryTrailingCentimeters;
        var margin = settings?.SummaryMarginToPageCentimeters ?? defaults.SummaryMarginToPageCentimeters;

        // Text is rotated 90 degrees for the right-hand placement, so it runs along the vertical
        // strip.
        var text = new PdfMarkText { RelativeContainer = new PadesVisualRectangle { Left = 0, Right = 0, Top = 0, Bottom = 0 }, Rotation = showRight ? PdfMarkRotation.D90 : PdfMarkRotation.D0 };
        text.AddSection(new PdfTextSection { Text = string.Join("; ", lines.Prepend($"{localizer["PrintVersion"]} {key}")), FontSize = 7 });
        // On the right, the configured height becomes the strip's width, and leading/trailing are
        // its top and bottom insets. At the bottom, height is vertical, and leading/trailing are
        // the left and right insets.
        var summary = new PdfMark
        {
            PageOption = PdfMarkPageOptions.AllPages,
            Container = showRight
                ? new PadesVisualRectangle { Right = margin, Width = height, Top = leading, Bottom = trailing }
                : new PadesVisualRectangle { Bottom = margin, Height = height, Left = leading, Right = trailing },
            Elements = { text },
        };
        // throwIfSignedPdf false lets the signed PDF be stamped, and preserveSignatures asks the
        // marker to keep its existing signatures.
        var marker = pkiMarkHelper.CreateMarker(throwIfSignedPdf: false, preserveSignatures: true);
        marker.AddMark(summary);
        using var withSummary = marker.WriteMarksToStream(printable);
        return concatenate(withSummary, manifest);
    }

    public async Task<MemoryStream> GenerateSignatureMarksVersionAsync(MemoryStream signedFile, string mimeType, string key, string printerFriendlySettingsStorageId = null, Document document = null)
    {
        // Unlike the printer-friendly version, there is no manifest fallback here: a file with no
        // PDF throws.
        var printable = getPrintablePdf(signedFile, mimeType) ?? throw new InvalidOperationException("The file has no PDF to stamp marks on");
        var marks = (document?.DocumentMarks ?? new List<DocumentMark>()).ConvertAll(m => new DocumentMarkDto(m));
        // With no document there are no marks, so this returns early. The document is therefore
        // non-null wherever it is read below.
        if (!marks.Any())
            return printable;

        // Page count and signers are read so marks can be converted with their visual
        // representation.
        var pdfMarks = await pkiMarkHelper.ConvertToPdfMarkAsync(marks, documentMarkService.GetPdfNumberOfPages(printable), convertVisualRepresentation: true,
            signerDtos: await signatureService.GetSignersAsync(signedFile.SeekBegin(), mimeType, false, document.FlowActions, document.ForceCadesSignature, false, document.SignatureType, document.SecurityContextId));
        var marker = pkiMarkHelper.CreateMarker(throwIfSignedPdf: false, preserveSignatures: true);
        pdfMarks.ForEach(marker.AddMark);
        return marker.WriteMarksToStream(printable);
    }

    /// <summary>
    /// The PDF the file shows: the PDF itself, or the one a CMS (CAdES) file encapsulates; null for other content.
    /// </summary>
    private static MemoryStream getPrintablePdf(MemoryStream signedFile, string mimeType)
    {
        // PDFs are used as they are, and XML types give nothing. Any other type is opened as a
        // CAdES signature to take its encapsulated content.
        var content = mimeType == "application/pdf" ? signedFile.ToArray()
            : Constants.MimeTypes.Xml.Contains(mimeType) ? null
            : CadesSignature.Open(signedFile.ToArray()).GetEncapsulatedContent();
        // Only content over four bytes that starts with "%PDF" counts as printable. For example, a
        // CAdES file that wraps a Word file gives null here.
        return content != null && content.Length > 4 && content[0] == '%' && content[1] == 'P' && content[2] == 'D' && content[3] == 'F' ? new MemoryStream(content) : null;
    }

    private MemoryStream buildManifest(string key, List<string> lines)
    {
        var output = new MemoryStream();
        // The configured margin is in centimeters, at 28.35 points each; for example, 2 cm becomes
        // 56.7 points.
        var marginPoints = (float)(printerFriendlyConfig.Value.ManifestPageMargin * 28.35);
        var pdf = new iTextSharp.text.Document(PageSize.A4, marginPoints, marginPoints, marginPoints, marginPoints);
        var writer = PdfWriter.GetInstance(pdf, output);
        // Closing the document must not close the output, so it can be rewound and returned.
        writer.CloseStream = false;
        pdf.Open();
        pdf.Add(new Paragraph($"{localizer["PrintVersion"]} {key}", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 13)));
        foreach (var line in lines)
            pdf.Add(new Paragraph(line, FontFactory.GetFont(FontFactory.HELVETICA, 9)));
        pdf.Close();
        output.Position = 0;
        return output;
    }

    /// <summary>
    /// Copies every page of each PDF, in argument order, into one new PDF.
    /// </summary>
    private static MemoryStream concatenate(params MemoryStream[] pdfs)
    {
        var output = new MemoryStream();
        var document = new iTextSharp.text.Document();
        var copy = new PdfCopy(document, output);
        copy.CloseStream = false;
        document.Open();
        foreach (var pdf in pdfs)
        {
            // Each reader works on a byte copy, so the source stream's position does not matter.
            var reader = new PdfReader(pdf.ToArray());
            // PDF page numbers start at 1.
            for (var page = 1; page <= reader.NumberOfPages; page++)
                copy.AddPage(copy.GetImportedPage(reader, page));
            reader.Close();
        }
        document.Close();
        output.Position = 0;
        return output;
    }
}
