/*
 * Shared toolkit for building PDF reports with iTextSharp: fixed fonts and colours, helpers for
 * headers, sections and tables, and ways to merge generated pages, stored PDFs and images into one
 * output. Subclasses supply ReportTitle and may supply ReportLogoName. A part can be rendered into
 * its own A4 Document on a MemoryStream by ConcatNewPdf or ConcatNewPdfAsync and then appended to
 * a caller-owned PdfCopy. This lets one report mix A4 pages with pages sized to each picture.
 * Stored files come from BlobStorage, logos from the customizable asset loader, and failures while
 * appending a file are rethrown as ApiException with DocumentErrorAppendingToReport.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ApiErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using DateTimeOffsetExtensions = Melsano.AmpliaRegNg.Site.DateTimeOffsetExtensions;

namespace Melsano.AmpliaRegNg.Site.Services;

public abstract class BaseReportGenerator
{
    private readonly ICustomizableAssetLoader customizableAssetLoader;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly ILogger logger;
    protected readonly BlobStorage BlobStorage;

    protected static readonly Font HeaderFont = new(Font.HELVETICA, 15f, Font.BOLD);
    protected static readonly Font SectionTitleFont = new(Font.HELVETICA, 12f, Font.BOLD);
    protected static readonly Font RegularFont = new(Font.HELVETICA, 10f, Font.NORMAL);
    protected static readonly Font BoldFont = new(Font.HELVETICA, 10f, Font.BOLD);

    protected static readonly BaseColor HeaderBackgroundColor = new(90, 90, 90);
    protected static readonly BaseColor AlternateRowColor = new(240, 240, 240);

    protected const string AmpliaRegLogo = "dark-logo.png";
    protected abstract string ReportTitle { get; }

    protected BaseReportGenerator(
        ICustomizableAssetLoader customizableAssetLoader,
        IOptions<GeneralConfig> generalConfig,
        ILogger logger,
        BlobStorage blobStorage)
    {
        this.customizableAssetLoader = customizableAssetLoader;
        this.generalConfig = generalConfig;
        this.logger = logger;
        BlobStorage = blobStorage;
    }

    /// <summary>
    /// Null or whitespace means only the fixed logo is drawn, and AppendReportBackgroundAsync then
    /// builds a one-column table.
    /// </summary>
    protected virtual string ReportLogoName { get => null; }

    /// <summary>
    /// The document is opened before it is returned, so callers can add content at once and must
    /// call Close to finish the PDF; margins are in points.
    /// </summary>
    protected Document StartDocumentGeneration(Stream stream, float marginLeft = 40, float marginRight = 40, float marginTop = 30, float marginBottom = 30)
    {
        var doc = new Document(PageSize.A4, marginLeft, marginRight, marginTop, marginBottom);

        doc.AddCreationDate();

        var writer = PdfWriter.GetInstance(doc, stream);
        // CloseStream false leaves the stream open after doc.Close, which ConcatNewPdf relies on
        // to rewind and read the MemoryStream.
        writer.CloseStream = false;

        doc.Open();

        return doc;
    }

    /// <summary>
    /// Renders one part into an in-memory PDF and appends its pages to pdfCopy. The document must
    /// be closed before the rewind, since Close writes the end of the PDF, and PdfCopy then reads
    /// the buffer from its start.
    /// </summary>
    protected async Task ConcatNewPdfAsync(PdfCopy pdfCopy, Func<Document, Task> genActionAsync)
    {
        using var buffer = new MemoryStream();
        var doc = StartDocumentGeneration(buffer);
        await genActionAsync(doc);
        doc.Close();

        buffer.Seek(0, SeekOrigin.Begin);
        pdfCopy.Concat(buffer);
    }

    /// <summary>
    /// Synchronous twin of ConcatNewPdfAsync, used below for pages that hold a single image.
    /// </summary>
    protected void ConcatNewPdf(PdfCopy pdfCopy, Action<Document> genAction)
    {
        using var buffer = new MemoryStream();
        var doc = StartDocumentGeneration(buffer);
        genAction(doc);
        doc.Close();

        buffer.Seek(0, SeekOrigin.Begin);
        pdfCopy.Concat(buffer);
    }

    protected async Task AppendReportBackgroundAsync(Document doc)
    {
        bool shouldAppendServicePointLogo = !string.IsNullOrWhiteSpace(ReportLogoName);

        // With two columns the service point logo sits left and the fixed logo right; with one
        // column the fixed logo fills the row.
        var logosTable = new PdfPTable(shouldAppendServicePointLogo ? 2 : 1)
        {
            WidthPercentage = 100
        };

        if (shouldAppendServicePointLogo)
        {
            var servicePointAssetCreated = await LoadLogoAsync(ReportLogoName);

            logosTable.AddCell(new PdfPCell(servicePointAssetCreated)
            {
                Border = 0,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE,
            });
        }

        var ampliaRegLogo = await LoadLogoAsync(AmpliaRegLogo);

        var logoCell = new PdfPCell(ampliaRegLogo)
        {
            Border = 0,
            HorizontalAlignment = Element.ALIGN_CENTER,
            VerticalAlignment = Element.ALIGN_MIDDLE
        };

        logosTable.AddCell(logoCell);
        doc.Add(logosTable);
    }

    protected void AddHeader(Document doc)
    {
        var title = new Paragraph(ReportTitle, HeaderFont)
        {
            Alignment = Element.ALIGN_CENTER,
            SpacingAfter = 20
        };
        doc.Add(title);
    }

    protected void AddOrderInfo(Document doc, Order order)
    {
        var orderInfo = new Paragraph($"Pedido: {order.Number}", RegularFont)
        {
            SpacingBefore = 10
        };
        doc.Add(orderInfo);
        // The empty paragraph only adds 20 points of space before whatever follows.
        doc.Add(new Paragraph { SpacingBefore = 20 });
    }

    protected void AddSection(Document doc, string title, PdfPTable table)
    {
        var sectionTitle = new Paragraph(title, SectionTitleFont)
        {
            SpacingBefore = 10,
            SpacingAfter = 10
        };
        doc.Add(sectionTitle);
        doc.Add(table);
    }

    /// <summary>
    /// widths are relative weights, and SetWidths expects one entry per column.
    /// </summary>
    protected PdfPTable CreateStyledTable(int columns, float[] widths)
    {
        var table = new PdfPTable(columns)
        {
            WidthPercentage = 100,
            SpacingBefore = 10,
            SpacingAfter = 10
        };
        table.SetWidths(widths);
        return table;
    }

    protected void AddTableHeaders(PdfPTable table, params string[] headers)
    {
        foreach (var header in headers)
        {
            table.AddCell(CreateHeaderCell(header));
        }
    }

    /// <summary>
    /// The caller decides the colour here through isAlternate, whereas AutoAlternatingTable tracks
    /// it itself; null values show as 'N/A'.
    /// </summary>
    protected void AddDataRow(PdfPTable table, bool isAlternate, params string[] values)
    {
        var backgroundColor = isAlternate ? AlternateRowColor : BaseColor.White;
        foreach (var value in values)
        {
            table.AddCell(CreateDataCell(value ?? "N/A", backgroundColor));
        }
    }

    protected PdfPCell CreateHeaderCell(string text)
    {
        return new PdfPCell(new Phrase(text, BoldFont))
        {
            BackgroundColor = HeaderBackgroundColor,
            Padding = 8,
            HorizontalAlignment = Element.ALIGN_LEFT
        };
    }

    protected PdfPCell CreateDataCell(string text, BaseColor backgroundColor)
    {
        return new PdfPCell(new Phrase(text, RegularFont))
        {
            BackgroundColor = backgroundColor,
            Padding = 8,
            HorizontalAlignment = Element.ALIGN_LEFT
        };
    }

    /// <summary>
    /// Item1 of the loaded asset is handed to Image.GetInstance, and ScaleToFit shrinks or grows
    /// the logo within 200 by 100 while keeping its aspect ratio.
    /// </summary>
    protected async Task<Image> LoadLogoAsync(string logoName)
    {
        var logoFile = await customizableAssetLoader.GetAssetAsync(logoName);
        var logo = iTextSharp.text.Image.GetInstance(logoFile.Item1);
        logo.ScaleToFit(200, 100);

        return logo;
    }

    protected void AppendImage(Document doc, byte[] fileBytes, string title = null)
    {
        // Load the image and use its actual size (no scaling)
        Image image = Image.GetInstance(fileBytes);

        image.SetAbsolutePosition(0, 0);

        // The page size is set to the image's own width and height before NewPage, so the new page
        // matches the picture and the image placed at (0,0) covers it without scaling.
        doc.SetPageSize(new Rectangle(image.Width, image.Height));
        doc.NewPage();
        doc.Add(image);
    }

    /// <summary>
    /// Detects the type from the bytes themselves: a PDF is appended page by page, an image gets a
    /// page of its own via ConcatNewPdf, and empty input is skipped with a warning. Any other type,
    /// like any failure, is logged and rethrown as ApiException. The work runs synchronously and a
    /// completed task is returned.
    /// </summary>
    protected Task AddDocumentFileAsync(PdfCopy pdfCopy, byte[] fileBytes, string title)
    {
        try
        {
            if (fileBytes == null || fileBytes.Length == 0)
            {
                logger.LogWarning("Empty or null file bytes for {Title}", title);
                return Task.CompletedTask;
            }

            var mimeType = Util.GetMimeTypeByBytes(fileBytes);

            if (Util.IsPdf(mimeType))
            {
                using var pdfStream = new MemoryStream(fileBytes);
                pdfCopy.Concat(pdfStream);
            }
            else if (Util.IsImage(mimeType))
            {
                ConcatNewPdf(pdfCopy, doc =>
                {
                    AppendImage(doc, fileBytes, title);
                });
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to append {Title} to report", title);
            throw new ApiException(ApiErrorCodes.DocumentErrorAppendingToReport, "Unable appending document '" + title + "' to report", null, e);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same dispatch driven by the stored MimeType. A PDF is streamed from blob storage straight
    /// into pdfCopy, an image is read whole into memory, and a video is logged and skipped, adding
    /// no page. A failure is wrapped in ApiException without being logged here.
    /// </summary>
    protected async Task AddDocumentFileAsync(PdfCopy pdfCopy, HolderFile file, string title)
    {
        byte[] fileBytes;

        try
        {
            if (Util.IsPdf(file.MimeType))
            {
                using var fileBlob = await BlobStorage.OpenReadAsync(BlobStorageFolders.HolderFiles, file.Id);
                pdfCopy.Concat(fileBlob);
            }
            else if (Util.IsImage(file.MimeType))
            {
                fileBytes = await BlobStorage.GetAsync(BlobStorageFolders.HolderFiles, file.Id);
                ConcatNewPdf(pdfCopy, doc =>
                {
                    AppendImage(doc, fileBytes, title);
                });
            }
            else if (Util.IsVideo(file.MimeType))
            {
                // Videos are not supported in PDF reports - they cannot be embedded
                logger.LogInformation("Ignoring video file {FileId} ({FileName}) - not supported in PDF reports", file.Id, file.FileName);
            }
            else
            {
                throw new NotImplementedException("Unexpected file mime type " + file.MimeType);
            }
        }
        catch (Exception e)
        {
            throw new ApiException(ApiErrorCodes.DocumentErrorAppendingToReport, "Unable to append '" + file.FileName + "' to report", null, e);
        }
    }

    protected string FormatDate(DateTimeOffset? date)
    {
        // Null gives an empty string; otherwise the instant is moved into the configured default
        // time zone before it is formatted.
        return date.HasValue
            ? EngineUtil.ConvertToDefaultTimeZone(date.Value, generalConfig.Value).ToDateTimeGmtString()
            : "";
    }

    protected string FormatBoolean(bool? value)
    {
        // Null gives an empty string; true and false become the Portuguese 'Sim' and 'Não'.
        return !value.HasValue ? "" : (value.Value ? "Sim" : "Não");
    }

    protected string FormatPercentage(double? value)
    {
        // P2 multiplies by 100 and keeps two decimals in the current culture's format, so 0.1234
        // becomes 12.34 percent; null gives 'N/A'.
        return value.HasValue ? $"{value:P2}" : "N/A";
    }

    /// <summary>
    /// Creates a table wrapper that automatically manages alternating row colors
    /// </summary>
    protected AutoAlternatingTable CreateAutoAlternatingTable(int columns, float[] widths)
    {
        var table = CreateStyledTable(columns, widths);
        return new AutoAlternatingTable(table, this);
    }

    /// <summary>
    /// Wraps a table with a row counter so rows alternate white and grey without the caller
    /// tracking parity.
    /// </summary>
    protected class AutoAlternatingTable
    {
        private readonly PdfPTable table;
        private readonly BaseReportGenerator parent;
        private int rowCounter = 0;

        public AutoAlternatingTable(PdfPTable table, BaseReportGenerator parent)
        {
            this.table = table;
            this.parent = parent;
        }

        public AutoAlternatingTable AddDataRow(params string[] values)
        {
            // Parity is read before the increment, so the first row (counter 0) is white, the
            // second grey and the third white again; returning this lets calls be chained.
            bool isAlternate = rowCounter % 2 == 1;
            rowCounter++;

            var backgroundColor = isAlternate ? AlternateRowColor : BaseColor.White;
            foreach (var value in values)
            {
                table.AddCell(parent.CreateDataCell(value ?? "N/A", backgroundColor));
            }

            return this;
        }

        public PdfPTable GetTable() => table;
    }
}
