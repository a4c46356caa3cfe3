/*
 * Abstract base for building PDF reports with iTextSharp. Subclasses supply a logo asset name and
 * a title. The class provides helpers to open an A4 document on a caller's stream, render a
 * sub-document into memory and concatenate it into a PdfCopy, style tables and cells, and format
 * dates, booleans and percentages. Holder files and raw bytes are added by type. PDFs are
 * concatenated as they are, images are wrapped in a single page sized to the image, videos in
 * holder files are skipped and other types fail. Failures while adding a file are rethrown as
 * ApiException with a localized message naming the item.
 */
using Entities = Melsano.AmpliaRegNg.Site.Entities;
using Classes = Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Spa.Engine;
using Microsoft.Extensions.Logging;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report
{
    public abstract class BaseReportGenerator
    {
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IStringLocalizer localizer;
        private readonly ILogger logger;
        protected readonly BlobStorage BlobStorage;
        /// <summary>
        /// Asset name of the right-hand logo, loaded through the customizable asset loader in
        /// AppendReportBackgroundAsync.
        /// </summary>
        protected const string AmpliaRegLogo = "dark-logo.png";

        // Common font styles
        protected static readonly Font HeaderFont = new(Font.HELVETICA, 15, Font.BOLD);
        protected static readonly Font SectionTitleFont = new(Font.HELVETICA, 12, Font.BOLD);
        protected static readonly Font RegularFont = new(Font.HELVETICA, 10, Font.NORMAL);
        protected static readonly Font BoldFont = new(Font.HELVETICA, 10, Font.BOLD);
        protected static readonly BaseColor HeaderBackgroundColor = new(90, 90, 90);
        protected static readonly BaseColor AlternateRowColor = new(240, 240, 240);

        /// <summary>
        /// Asset name of the left-hand logo in the report background header.
        /// </summary>
        protected abstract string ReportLogoName { get; }

        /// <summary>
        /// Text printed centered by AddHeader.
        /// </summary>
        protected abstract string ReportTitle { get; }

        protected BaseReportGenerator(
            ICustomizableAssetLoader customizableAssetLoader,
            IOptions<GeneralConfig> generalConfig,
            IStringLocalizer localizer,
            ILogger logger,
            BlobStorage blobStorage,
            Entities.AppDbContext dbContext)
        {
            this.customizableAssetLoader = customizableAssetLoader;
            this.generalConfig = generalConfig;
            this.localizer = localizer;
            this.logger = logger;
            BlobStorage = blobStorage;
        }

        /// <summary>
        /// CloseStream is false, so closing the returned document finishes the PDF but leaves the
        /// stream open. ConcatNewPdf depends on that to rewind and read its buffer after
        /// doc.Close(). The document is returned open, and the caller must close it.
        /// </summary>
        protected Document StartDocumentGeneration(Stream stream, float marginLeft = 40, float marginRight = 40, float marginTop = 30, float marginBottom = 30)
        {
            var document = new Document(PageSize.A4, marginLeft, marginRight, marginTop, marginBottom);
            document.AddCreationDate();

            var writer = PdfWriter.GetInstance(document, stream);
            writer.CloseStream = false;

            document.Open();

            return document;
        }

        /// <summary>
        /// Async twin of ConcatNewPdf. The callback writes into a fresh in-memory document, which
        /// is closed to finalize it, rewound and appended page by page to pdfCopy before the buffer
        /// is disposed.
        /// </summary>
        protected async Task ConcatNewPdfAsync(PdfCopy pdfCopy, Func<Document, Task> genActionAsync)
        {
            using (var buffer = new MemoryStream())
            {
                var doc = StartDocumentGeneration(buffer);
                await genActionAsync(doc);
                doc.Close();

                // The writer leaves the position at the end of the buffer, so without the rewind
                // Concat would read nothing.
                buffer.Seek(0, SeekOrigin.Begin);
                pdfCopy.Concat(buffer);
            }
        }

        protected void ConcatNewPdf(PdfCopy pdfCopy, Action<Document> genAction)
        {
            using (var buffer = new MemoryStream())
            {
                var doc = StartDocumentGeneration(buffer);
                genAction(doc);
                doc.Close();

                buffer.Seek(0, SeekOrigin.Begin);
                pdfCopy.Concat(buffer);
            }
        }

        /// <summary>
        /// Builds a full-width, borderless two-column table with the report logo on the left and
        /// the fixed logo on the right, each scaled by LoadLogoAsync.
        /// </summary>
        protected async Task AppendReportBackgroundAsync(Document doc)
        {
            var reportLogoImage = await LoadLogoAsync(ReportLogoName);
            var regLogoImage = await LoadLogoAsync(AmpliaRegLogo);

            var headerTable = new PdfPTable(2) { WidthPercentage = 100 };
            headerTable.AddCell(new PdfPCell(reportLogoImage) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE });
            headerTable.AddCell(new PdfPCell(regLogoImage) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE });
            doc.Add(headerTable);
        }

        protected void AddHeader(Document doc)
        {
            doc.Add(new Paragraph(ReportTitle, HeaderFont)
            {
                Alignment = Element.ALIGN_CENTER,
                SpacingAfter = 20
            });
        }

        protected void AddOrderInfo(Document doc, Entities.Order order)
        {
            doc.Add(new Paragraph($"Pedido: {order.Number}", RegularFont)
            {
                SpacingBefore = 10
            });

            // The empty paragraph only adds 20 points of vertical space below the order line.
            doc.Add(new Paragraph { SpacingBefore = 20 });
        }

        protected void AddSection(Document doc, string title, PdfPTable table)
        {
            doc.Add(new Paragraph(title, SectionTitleFont) { SpacingBefore = 10, SpacingAfter = 10 });
            doc.Add(table);
        }

        protected PdfPTable CreateStyledTable(int columns, float[] widths)
        {
            var table = new PdfPTable(columns)
            {
                WidthPercentage = 100,
                SpacingBefore = 10f,
                SpacingAfter = 10f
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
        /// Callers alternate isAlternate to stripe rows in light gray and white. A null value is
        /// shown as "N/A", and each value fills one cell, so one row needs as many values as the
        /// table has columns.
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

        protected async Task<Image> LoadLogoAsync(string logoName)
        {
            // Only the first tuple item, the asset bytes, is used.
            var logoData = (await customizableAssetLoader.GetAssetAsync(logoName)).Item1;
            var logo = Image.GetInstance(logoData);
            // ScaleToFit keeps the aspect ratio within a 200 by 100 point box.
            logo.ScaleToFit(200, 100);
            return logo;
        }

        protected void AppendImage(Document doc, byte[] fileBytes, string? title = null)
        {
            Image image = Image.GetInstance(fileBytes);
            image.SetAbsolutePosition(0, 0);
            // The page size is changed before NewPage, so the page holding the image takes the
            // image's own dimensions. The image is placed at the origin and covers that page
            // exactly.
            doc.SetPageSize(new Rectangle(image.Width, image.Height));
            doc.NewPage();
            doc.Add(image);
        }

        /// <summary>
        /// All the work is synchronous, so a completed task is returned. Null or empty bytes are
        /// logged and skipped. The type is detected from the bytes: PDFs are concatenated directly
        /// and images become a one-page PDF. Any other type, and any failure, is logged and
        /// rethrown as ApiException with the title in the localized message.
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

                var mimeType = Classes.Util.GetMimeTypeByBytes(fileBytes);

                if (Classes.Util.IsPdf(mimeType))
                {
                    using (var fileStream = new MemoryStream(fileBytes))
                    {
                        pdfCopy.Concat(fileStream);
                    }
                }
                else if (Classes.Util.IsImage(mimeType))
                {
                    ConcatNewPdf(pdfCopy, doc => AppendImage(doc, fileBytes, title));
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unable to append {Title} to report", title);
                throw new Classes.ApiException(Melsano.AmpliaRegNg.Api.ErrorCodes.InvalidEntityUpdateData, localizer["DocumentValidationGenerationError", "document", title], innerException: ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the stored MimeType rather than sniffing bytes. A PDF is streamed straight from
        /// blob storage, while an image is read fully into memory to build its page. A video is
        /// logged and skipped. Any failure is rethrown as ApiException naming the localized file
        /// type and the file name.
        /// </summary>
        protected async Task AddDocumentFileAsync(PdfCopy pdfCopy, Entities.HolderFile file, string title)
        {
            try
            {
                if (Classes.Util.IsPdf(file.MimeType))
                {
                    using var fileStream = await BlobStorage.OpenReadAsync(Classes.BlobStorageFolders.HolderFiles, file.Id);
                    pdfCopy.Concat(fileStream);
                }
                else if (Classes.Util.IsImage(file.MimeType))
                {
                    var fileBytes = await BlobStorage.GetAsync(Classes.BlobStorageFolders.HolderFiles, file.Id);
                    ConcatNewPdf(pdfCopy, doc => AppendImage(doc, fileBytes, title));
                }
                else if (Classes.Util.IsVideo(file.MimeType))
                {
                    // Video files cannot be included in PDF reports
                    logger.LogInformation("Ignoring video file {FileId} ({FileName}) - not supported in PDF reports", file.Id, file.FileName);
                    return;
                }
                else
                {
                    throw new NotImplementedException($"Unexpected file mime type {file.MimeType}");
                }
            }
            catch (Exception ex)
            {
                var displayName = localizer.Singular($"HolderFileTypes.{file.Type}");
                throw new Classes.ApiException(Melsano.AmpliaRegNg.Api.ErrorCodes.InvalidEntityUpdateData, localizer["DocumentValidationGenerationError", displayName, file.FileName], innerException: ex);
            }
        }

        protected string FormatDate(DateTimeOffset? date)
        {
            if (!date.HasValue)
            {
                return "";
            }

            // The value is converted to the configured default time zone before formatting; a null
            // value returns an empty string.
            return EngineUtil.ConvertToDefaultTimeZone(date.Value, generalConfig.Value).ToDateTimeGmtString();
        }

        protected string FormatBoolean(bool? value)
        {
            if (!value.HasValue)
            {
                return "";
            }

            // Returns the localized yes or no text; null gives an empty string.
            return value.Value ? localizer["Yes"]! : localizer["No"]!;
        }

        protected string FormatPercentage(double? value)
        {
            if (!value.HasValue)
            {
                return "N/A";
            }

            // P2 multiplies by 100 and keeps two decimals, so 0.1234 becomes 12.34 with a percent
            // sign placed by the current culture; null gives "N/A".
            return $"{value:P2}";
        }

        /// <summary>
        /// Appends pages in a fixed order: front, back, QR code, then facial biometric, each only
        /// when its id is set. The matching navigation property is passed to AddDocumentFileAsync,
        /// so it must be loaded whenever its id is set.
        /// </summary>
        protected async Task AddDocumentImagesAsync(PdfCopy pdfCopy, Entities.DocumentValidation documentValidation)
        {
            if (documentValidation.DocumentFrontId != null)
            {
                await AddDocumentFileAsync(pdfCopy, documentValidation.DocumentFront, "Documento - Frente");
            }

            if (documentValidation.DocumentBackId != null)
            {
                await AddDocumentFileAsync(pdfCopy, documentValidation.DocumentBack, "Documento - Verso");
            }

            if (documentValidation.DocumentQRCodeId != null)
            {
                await AddDocumentFileAsync(pdfCopy, documentValidation.DocumentQRCode, "Documento - QR Code");
            }

            if (documentValidation.BiometricReferenceId != null)
            {
                var facialBiometricBytes = await GetFacialBiometricAsync(documentValidation);
                // A NorletraPSBio record without a face image yields null, and the page is left out
                // silently.
                if (facialBiometricBytes != null)
                {
                    await AddDocumentFileAsync(pdfCopy, facialBiometricBytes, "Biometria Facial");
                }
            }
        }

        /// <summary>
        /// The BiometricReferenceId means different things depending on the source. For HolderFile
        /// it is the image blob itself. For NorletraPSBio it is a JSON blob whose first FaceImage body
        /// part holds the bytes. Callers must check that the id is set first. Any other source
        /// throws.
        /// </summary>
        protected async Task<byte[]?> GetFacialBiometricAsync(Entities.DocumentValidation documentValidation)
        {
            if (documentValidation.BiometricSource == Classes.BiometricSource.HolderFile)
            {
                return await BlobStorage.GetAsync(Classes.BlobStorageFolders.HolderFiles, documentValidation.BiometricReferenceId!.Value);
            }
            else if (documentValidation.BiometricSource == Classes.BiometricSource.NorletraPSBio)
            {
                var json = await BlobStorage.GetStringAsync(Classes.BlobStorageFolders.NorletraPSBioData, documentValidation.BiometricReferenceId!.Value);
                var biometricData = JsonConvert.DeserializeObject<BiometricsData>(json);
                // FirstOrDefault with ?. returns null when no FaceImage body part exists, and
                // AddDocumentImagesAsync then leaves the page out.
                return biometricData.BodyParts.FirstOrDefault(bp => bp.BodyPart == BodyPartTypes.FaceImage)?.Data;
            }

            throw new NotSupportedException();
        }
    }
}
