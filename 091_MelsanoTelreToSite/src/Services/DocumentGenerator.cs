/*
 * Builds PDF reports with iTextSharp into a stream the caller supplies: a liveness result report
 * and a video identification result report. Each public generator opens an A4 document through
 * startDocumentGeneration, chains localized paragraphs with Append and Then, and ends with Close,
 * while the caller's stream is left open. Optional parts are added only when their data is
 * present: captured face, captured document with its side pages, and recorded video with its
 * frames. Sections that must not split across pages go through addTogetherSection, and images are
 * either shrunk by getImageWithMaxSize or given a page of their own by appendImagePageWithTitle.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System.Threading;
using Microsoft.Extensions.Localization;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Melsano.TelreTo.Site.Services
{
    public class DocumentGenerator
    {
        /// <summary>
        /// Shared by every section title, table header and image page title in both reports.
        /// </summary>
        private static readonly Font HeaderFont = new Font(Font.HELVETICA, 15, Font.BOLD);
        /// <summary>
        /// Colors for ID scan step outcomes, chosen by GetStepOutcomeColor; the waived color is
        /// also used for the manual-validation notice.
        /// </summary>
        private static readonly BaseColor StepPassedColor = new BaseColor(0, 100, 0);
        private static readonly BaseColor StepNotPassedColor = new BaseColor(139, 0, 0);
        private static readonly BaseColor StepWaivedColor = new BaseColor(184, 134, 11);

        /// <summary>
        /// Loads the logo files named by the constants below as byte content.
        /// </summary>
        private readonly ICustomizableAssetLoader _customizableAssetLoader;
        /// <summary>
        /// Supplies the default time zone that format(DateTimeOffset?) converts dates into.
        /// </summary>
        private readonly IOptions<GeneralConfig> _generalConfig;
        private readonly IStringLocalizer<DocumentGenerator> _localizer;

        private const string FaceTecLogo = "facetec-logo.jpg";
        private const string FortFaceLogo = "fortface-logo.png";
        private const string TelreToLogo = "dark-logo.png";
        /// <summary>
        /// Maximum image height in PDF points for inline images; width is capped separately by the
        /// page's printable width.
        /// </summary>
        private const int ImageMaxHeight = 250;

        /// <summary>
        /// Printed into every video identification report so a reader can tell which layout
        /// produced it.
        /// </summary>
        public const string VideoIdentificationResultReportLayoutVersion = "2.1";

        public DocumentGenerator(ICustomizableAssetLoader customizableAssetLoader, IOptions<GeneralConfig> generalConfig, IStringLocalizer<DocumentGenerator> localizer)
        {
            _customizableAssetLoader = customizableAssetLoader;
            _generalConfig = generalConfig;
            _localizer = localizer;
        }

        /// <summary>
        /// Writes the logo header, the session summary lines and then optional full-page images for
        /// the face and the document. The awaits happen before any text is added, so the logos
        /// always come first on page one.
        /// </summary>
        public async Task GenerateLivenessResultReportAsync(Stream outStream, LivenessResultReportData data)
        {
            var doc = startDocumentGeneration(outStream);
            await appendLivenessResultReportBackgroundAsync(doc, data.BioLivenessSession);
            doc.Append(new Paragraph(_localizer["Session", data.BioLivenessSession.Id], HeaderFont) { Alignment = Element.ALIGN_CENTER })
                .Append(new Paragraph(_localizer["Success", format(data.BioLivenessSession.Success)]) { SpacingBefore = 20 })
                .Append(new Paragraph(_localizer["DateStarted", format(data.BioLivenessSession.DateStarted)]))
                .Append(new Paragraph(_localizer["DateEnded", format(data.BioLivenessSession.DateEnded)]))
                .Append(new Paragraph(_localizer["Attempts", data.LivenessStatus.FaceLivenessStatus.AttemptCount.ToString()]))
                .Append(new Paragraph(_localizer["TrustedOrigin", data.BioLivenessSession.TrustedOrigin]))
                .Then(d =>
                {
                    // The face and document pages are skipped when ResultData or the matching part
                    // is null, so a failed session still yields a one-page summary.
                    if (data.ResultData?.FaceData != null)
                    {
                        appendLivenessPhotoImage(doc, data);
                    }
                })
                .Then(d =>
                {
                    if (data.ResultData?.DocumentData != null)
                    {
                        appendLivenessDocumentsImage(doc, data);
                    }
                })
                .Close();
        }

        /// <summary>
        /// Picks the provider's logo, loads it and the product logo, and places them side by side
        /// in a borderless two-column table at full width. Any provider other than the two listed
        /// throws NotImplementedException before the table is added.
        /// </summary>
        private async Task appendLivenessResultReportBackgroundAsync(Document doc, IFaceLivenessSession session)
        {
            var livenessProviderLogoFilename = session.FaceLivenessProvider switch
            {
                FaceLivenessProviders.FaceTec => FaceTecLogo,
                FaceLivenessProviders.FortFace => FortFaceLogo,
                _ => throw new NotImplementedException()
            };

            var livenessProviderLogoBytes = (await _customizableAssetLoader.GetAssetAsync(livenessProviderLogoFilename)).Content;
            var livenessProviderLogoImage = Image.GetInstance(livenessProviderLogoBytes);
            // Shrinks or enlarges the logo to fit a 200 by 100 point box while keeping its aspect
            // ratio.
            livenessProviderLogoImage.ScaleToFit(200, 100);

            var telreToLogoBytes = (await _customizableAssetLoader.GetAssetAsync(TelreToLogo)).Content;
            var telreToLogoImage = Image.GetInstance(telreToLogoBytes);
            telreToLogoImage.ScaleToFit(200, 100);

            var background = new PdfPTable(2) { WidthPercentage = 100 };

            background.AddCell(new PdfPCell(livenessProviderLogoImage)
            {
                Border = PdfPCell.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE
            });

            background.AddCell(new PdfPCell(telreToLogoImage)
            {
                Border = PdfPCell.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE
            });

            doc.Add(background);
        }

        private void appendLivenessPhotoImage(Document doc, LivenessResultReportData data)
        {
            appendImagePageWithTitle(
                doc,
                data.ResultData.FaceData.FaceImage.Content,
                _localizer["LivenessPhoto"]);
        }

        /// <summary>
        /// Adds two image pages, front then back; both FrontImage and BackImage must be non-null,
        /// since only DocumentData itself is checked by the caller.
        /// </summary>
        private void appendLivenessDocumentsImage(Document doc, LivenessResultReportData data)
        {
            appendImagePageWithTitle(
                doc,
                data.ResultData.DocumentData.FrontImage.Content,
                _localizer["FrontImage"]);

            appendImagePageWithTitle(
                doc,
                data.ResultData.DocumentData.BackImage.Content,
                _localizer["BackImage"]);
        }

        /// <summary>
        /// Writes the title, the summary lines and the layout version, then the optional face,
        /// document and video parts in that order.
        /// </summary>
        public void GenerateVideoIdentificationResultReport(Stream outStream, VideoIdentificationResultReportData data)
        {
            var doc = startDocumentGeneration(outStream);

            // Set by the captured-document step and read by the recorded-video step, so it relies
            // on those Then callbacks running in the order they are chained; when true, the video
            // section starts on a fresh page instead of following a document image page.
            var sidePagesRendered = false;

            doc.Append(new Paragraph(_localizer["VideoIdentification", data.Session.Id], HeaderFont) { Alignment = Element.ALIGN_CENTER, SpacingAfter = 20 })
                .Then(d =>
                {
                    if (data.AddTimestampSpacing)
                    {
                        // Two blank paragraphs leave empty lines below the title when
                        // AddTimestampSpacing is set.
                        doc.Append(new Paragraph(" "), new Paragraph(" "));
                    }
                })
                .Append(new Paragraph(_localizer["Success", format(data.Session.Success)]))
                .Append(new Paragraph(_localizer["DateStarted", format(data.Session.DateStarted)]))
                .Append(new Paragraph(_localizer["DateEnded", format(data.Session.DateEnded)]))
                .Append(new Paragraph(_localizer["ResultReportLayoutVersion", VideoIdentificationResultReportLayoutVersion]))
                .Then(d =>
                {
                    if (data.CapturedFace != null)
                    {
                        appendVideoIdentificationCapturedFaceLivenessData(doc, data.CapturedFace);
                    }
                })
                .Then(d =>
                {
                    if (data.CapturedDocument != null)
                    {
                        sidePagesRendered = appendCapturedDocumentData(doc, data.CapturedDocument);
                    }
                })
                .Then(d =>
                {
                    if (data.RecordedVideo != null)
                    {
                        appendRecordedVideoData(doc, data.RecordedVideo, sidePagesRendered);
                    }
                })
                .Close();
        }

        /// <summary>
        /// Exposes the same localizer so callers can resolve the resource keys built by the static
        /// helpers below.
        /// </summary>
        public IStringLocalizer<DocumentGenerator> GetLocalizer() => _localizer;

        /// <summary>
        /// Puts the face liveness summary and the captured face image into one keep-together block,
        /// so the image is not separated from its heading.
        /// </summary>
        private void appendVideoIdentificationCapturedFaceLivenessData(Document doc, CapturedFaceResultReportData data)
        {
            addTogetherSection(doc, section =>
            {
                section.Append(
                    new Paragraph(_localizer["FaceLiveness"], HeaderFont),
                    new Paragraph(_localizer["Session", data.SessionId]),
                    new Paragraph(_localizer["CaptureProvider", format(data.Provider)]),
                    new Paragraph(_localizer["LivenessSuccess", format(data.Success)]),
                    new Paragraph(_localizer["CapturedFace"]),
                    getImageWithMaxSize(doc, data.Image.Content, ImageMaxHeight));
            }, spacingBefore: 20);
        }

        /// <summary>
        /// Adds the document summary block, then up to two side pages; returns true if at least one
        /// side page was added, which the caller uses to decide whether the video section needs a
        /// page break.
        /// </summary>
        private bool appendCapturedDocumentData(Document doc, CapturedDocumentResultReportData data)
        {
            addTogetherSection(doc, section =>
            {
                section.Append(
                    new Paragraph(_localizer["CapturedIdentificationDocument"], HeaderFont),
                    new Paragraph(_localizer["CaptureProvider", format(data.Provider)])
                ).Then(cell =>
                {
                    // The match level is printed together with its false acceptance rate as
                    // computed by FaceTecMatchLevelConverter.
                    if (data.MatchLevel.HasValue)
                    {
                        cell.Append(
                            new Paragraph(_localizer["MatchLevelFar", data.MatchLevel, FaceTecMatchLevelConverter.ToFalseAcceptanceRate(data.MatchLevel.Value)])
                        );
                    }
                }).Then(cell =>
                {
                    var fields = data.Parts.Fields;
                    // Property pattern: true only when Fields is non-null and has an expiration
                    // date, so the .Value below cannot throw.
                    if (fields is { DateOfExpiration : not null })
                    {
                        cell.Append(
                            new Paragraph(_localizer["DateOfExpiration", formatUtcDateOnly(data.Parts.Fields.DateOfExpiration.Value)])
                        );
                    }
                }).Then(cell =>
                {
                    if(data.Provider == IdentificationDocumentProviders.FaceTec)
                    {
                        cell.Append(new Paragraph(_localizer["FaceTecIdScanMark"]));
                    }
                });
            }, spacingBefore: 20);

            // Each side takes its image and validation separately; any missing link in
            // Parts.Front.Blob or in Validation gives null, and the side page decides what to
            // render from that.
            var frontRendered = appendCapturedDocumentSidePage(
                doc,
                _localizer["DocumentFront"],
                data.Parts.Front?.Blob?.Content,
                data.Validation?.Front
            );

            var backRendered = appendCapturedDocumentSidePage(
                doc,
                _localizer["DocumentBack"],
                data.Parts.Back?.Blob?.Content,
                data.Validation?.Back
            );

            return frontRendered || backRendered;
        }

        /// <summary>
        /// Returns false and adds nothing when both image and validation are null. Otherwise starts
        /// a new page with the title, the image if present, and, if validation exists, one colored
        /// line per step plus a manual-validation notice.
        /// </summary>
        private bool appendCapturedDocumentSidePage(Document doc, string title, byte[] image, IdScanSideValidationReportData validation)
        {
            if (image == null && validation == null)
            {
                return false;
            }

            doc.NewPage();
            doc.Append(
                new Paragraph(title, HeaderFont) { SpacingAfter = 10 });

            if (image != null)
            {
                doc.Append(getImageWithMaxSize(doc, image, ImageMaxHeight));
            }

            // A side with an image but no validation ends after the image; the page still counts
            // as rendered.
            if (validation == null)
            {
                return true;
            }

            doc.Append(new Paragraph(_localizer["IdScanValidations"], HeaderFont) { SpacingBefore = 10 });

            foreach (var step in validation.Steps)
            {
                doc.Append(buildStepResultParagraph(step));
            }

            // The notice appears when any step was waived without passing, matching the
            // IdScanStepNotPassedWaived outcome.
            if (validation.Steps.Exists(step => step.Waived is true && step.Passed is false))
            {
                doc.Append(new Paragraph(_localizer["IdScanRequiresManualValidation"], new Font(Font.HELVETICA, 12, Font.BOLD, StepWaivedColor)) { SpacingBefore = 10 });
            }

            return true;
        }

        /// <summary>
        /// Builds the key from the enum member's name, so renaming a member changes the key it
        /// looks up.
        /// </summary>
        public static string GetStepResourceKey(FaceTecIdScanValidationSteps step)
            => $"IdScanStep{step}";

        private string formatStepOutcome(IdScanStepValidationReportData step)
            => _localizer[GetStepOutcomeResourceKey(step)];

        /// <summary>
        /// Colors only the outcome words. If the localized sentence ends with the outcome text, it
        /// is split into a plain prefix and a colored suffix; for a sentence "Step: passed" with
        /// outcome "passed", the prefix is "Step: ". If a translation puts the outcome elsewhere,
        /// the whole sentence stays uncolored.
        /// </summary>
        private Paragraph buildStepResultParagraph(IdScanStepValidationReportData step)
        {
            string stepName = _localizer[GetStepResourceKey(step.Step)];
            var outcome = formatStepOutcome(step);
            string sentence = _localizer["IdScanStepResult", stepName, outcome];

            var paragraph = new Paragraph();
            if (sentence.EndsWith(outcome, StringComparison.Ordinal))
            {
                // The range operator ..^outcome.Length drops exactly the outcome's characters from
                // the end.
                paragraph.Add(new Chunk(sentence[..^outcome.Length]));
                paragraph.Add(new Chunk(outcome, new Font(Font.HELVETICA, 12, Font.UNDEFINED, GetStepOutcomeColor(step))));
            }
            else
            {
                paragraph.Add(new Chunk(sentence));
            }

            return paragraph;
        }

        /// <summary>
        /// Failing decides first: a step that did not pass gets the not-passed color whether or not
        /// it was waived.
        /// </summary>
        public static BaseColor GetStepOutcomeColor(IdScanStepValidationReportData step)
        {
            if (!step.Passed)
            {
                return StepNotPassedColor;
            }
            else if (step.Waived)
            {
                // passed, but waived
                return StepWaivedColor;
            }
            else
            {
                // passed, and not waived
                return StepPassedColor;
            }
        }

        /// <summary>
        /// Maps the four combinations of Waived and Passed to four resource keys; unlike the color,
        /// waived and not passed has a key of its own.
        /// </summary>
        public static string GetStepOutcomeResourceKey(IdScanStepValidationReportData step)
        {
            if (step.Waived)
            {
                return step.Passed ? "IdScanStepWaived" : "IdScanStepNotPassedWaived";
            }
            else
            {
                return step.Passed ? "IdScanStepPassed" : "IdScanStepNotPassed";
            }
        }

        /// <summary>
        /// Puts the video summary and the first frame into one keep-together block, then gives each
        /// further frame its own block. The optional lines appear only when their values are
        /// present.
        /// </summary>
        private void appendRecordedVideoData(Document doc, RecordedVideoReportData data, bool startOnNewPage)
        {
            if (startOnNewPage)
            {
                doc.NewPage();
            }
            addTogetherSection(doc, section =>
            {
                section.Append(new Paragraph(_localizer["RecordedVideo"], HeaderFont))
                    .Then(cell =>
                    {
                        // The hash line is not localized; only the value is inserted.
                        if (data.Sha256 != null)
                        {
                            cell.Append(
                                new Paragraph($"Hash (SHA-256): {data.Sha256}")
                            );
                        }
                    }).Then(cell =>
                    {
                        if (data.Duration.HasValue)
                        {
                            cell.Append(
                                new Paragraph(_localizer["Duration", format(data.Duration.Value)])
                            );
                        }
                    }).Then(cell =>
                    {
                        if (data.FramesAnalyzedCount.HasValue)
                        {
                            cell.Append(
                                new Paragraph(_localizer["FramesAnalyzed", data.FramesAnalyzedCount.Value])
                            );
                        }
                    }).Then(cell =>
                    {
                        if (data.FramesAverageNormalizedMatchLevel.HasValue)
                        {
                            // The normalized average is shown as a percentage with two decimals,
                            // e.g. 0.8734 becomes 87.34.
                            cell.Append(
                                new Paragraph(_localizer["FramesMatch", (data.FramesAverageNormalizedMatchLevel.Value * 100).ToString("F2")])
                            );
                        }
                    }).Then(cell =>
                    {
                        if (data.FramesAverageMatchLevel.HasValue)
                        {
                            // The average is printed with two decimals, but its false acceptance
                            // rate uses the floored integer level, e.g. 7.6 shows as 7.60 with the
                            // rate for level 7.
                            cell.Append(
                                new Paragraph(_localizer["AverageMatchLevelFar", data.FramesAverageMatchLevel.Value.ToString("F2"), FaceTecMatchLevelConverter.ToFalseAcceptanceRate((int)Math.Floor(data.FramesAverageMatchLevel.Value))])
                            );
                        }
                    }).Then(cell =>
                    {
                        if (data.Frames.Count > 0)
                        {
                            cell.Append(new Paragraph(""));
                            // The first frame is placed in the summary cell after a blank
                            // paragraph, with position 1.
                            appendProcessedFrame(doc, cell, data.Frames[0], 1);
                        }
                    });
            }, spacingBefore: 20);
            // Frames from index 1 on get numbers 2, 3 and so on. Capturing i in the lambda works
            // because addTogetherSection calls it at once, before the loop moves on.
            for(var i = 1; i < data.Frames.Count; i++)
            {
                addTogetherSection(
                    doc,
                    section => appendProcessedFrame(doc, section, data.Frames[i], i + 1),
                    spacingBefore: 20);
            }
        }

        /// <summary>
        /// Appends a size-limited frame image and a caption with its 1-based position; a missing
        /// match level is shown as 0.
        /// </summary>
        private void appendProcessedFrame(Document doc, PdfPCell section, ProcessedFrameReportData data, int position)
        {
            section
                .Append(getImageWithMaxSize(doc, data.Image.Content, ImageMaxHeight))
                .Append(new Paragraph(_localizer["FrameInfo", position, data.MatchLevel ?? 0]));
        }

        /// <summary>
        /// Creates an A4 document with margins in points and opens it; content can only be added
        /// once it is open.
        /// </summary>
        private Document startDocumentGeneration(Stream stream,
            float marginLeft = 40, float marginRight = 40, float marginTop = 30, float marginBottom = 30)
        {
            var doc = new Document(PageSize.A4, marginLeft, marginRight, marginTop, marginBottom);
            doc.AddCreationDate();
            var writer = PdfWriter.GetInstance(doc, stream);
            // Keeps the caller's stream open when the document is closed, so the caller still owns
            // and disposes it.
            writer.CloseStream = false;
            doc.Open();
            return doc;
        }

        /// <summary>
        /// Null gives an empty string; otherwise the instant is converted to the configured default
        /// time zone before ToGmtString formats it.
        /// </summary>
        private string format(DateTimeOffset? date)
        {
            if (date is null)
            {
                return "";
            }

            var localDate = EngineUtil.ConvertToDefaultTimeZone(date.Value, _generalConfig);
            return localDate.ToGmtString();
        }

        /// <summary>
        /// Takes the calendar date of the UTC instant and drops the time, then formats it in the
        /// current thread's culture; null gives an empty string.
        /// </summary>
        private string formatUtcDateOnly(DateTimeOffset? date)
        {
            if (date is null)
            {
                return "";
            }

            var localDate = DateOnly.FromDateTime(date.Value.UtcDateTime);
            return localDate.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string format(TimeSpan duration)
        {
            // The hh specifier shows only the hours component, so whole days are not printed; 1
            // day and 2 hours comes out as 02:00:00.
            return duration.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Fixed product labels, not localized; any other provider value throws
        /// NotImplementedException.
        /// </summary>
        private string format(FaceCaptureProviders provider)
        {
            return provider switch
            {
                FaceCaptureProviders.FaceTec => "FaceTec 3D Liveness",
                FaceCaptureProviders.FortFace => "FortFace Liveness",
                _ => throw new NotImplementedException()
            };
        }

        private string format(IdentificationDocumentProviders provider)
        {
            return provider switch
            {
                IdentificationDocumentProviders.FaceTec => "FaceTec ID Scan",
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Null gives an empty string, so a missing flag leaves the localized line with no value.
        /// </summary>
        private string format(bool? value)
        {
            return value.HasValue ? (value.Value ? _localizer["Yes"] : _localizer["No"]) : "";
        }

        /// <summary>
        /// Wraps content in a one-column, full-width, borderless table with KeepTogether set, so
        /// iText moves the whole block to the next page instead of splitting it when it fits on one
        /// page.
        /// </summary>
        private void addTogetherSection(Document document, Action<PdfPCell> sectionInitializer, int? spacingBefore = null)
        {
            var table = new PdfPTable(1);
            table.WidthPercentage = 100;
            table.KeepTogether = true;
            if (spacingBefore.HasValue)
            {
                table.SpacingBefore = spacingBefore.Value;
            }
            var cell = new PdfPCell();
            // The initializer fills the cell before it is added; all content for the section must
            // be appended inside it.
            sectionInitializer(cell);
            cell.Border = PdfPCell.NO_BORDER;
            table.AddCell(cell);
            document.Add(table);
        }

        /// <summary>
        /// Shrinks the image to fit both maxHeight and 90% of the printable width and never
        /// enlarges it. On A4 with 40-point side margins the width cap is (595 - 80) * 0.9 = 463.5;
        /// a 1000 by 500 image gets ratios 0.4635 and 0.5, so it is scaled to 46.35%.
        /// </summary>
        private Image getImageWithMaxSize(Document document, byte[] imageBytes, float maxHeight)
        {
            var image = Image.GetInstance(imageBytes);
            var maxWidth = (document.PageSize.Width - document.LeftMargin - document.RightMargin) * 0.9f;

            var imageWidth = image.Width;
            var imageHeight = image.Height;

            var widthRatio = maxWidth / imageWidth;
            var heightRatio = maxHeight / imageHeight;
            var ratio = Math.Min(widthRatio, heightRatio);

            if (ratio < 1)
            {
                image.ScalePercent(ratio * 100);
            }

            image.SpacingBefore = 20;
            image.Alignment = Element.ALIGN_LEFT;
            return image;
        }

        /// <summary>
        /// Gives the image a page of its own, sized to its width and to its height plus a 50-point
        /// title row, with zero margins so the table fills the page exactly. SetPageSize and
        /// SetMargins only take effect on the next page, which is why NewPage comes after them;
        /// they stay in effect for any later page as well.
        /// </summary>
        private void appendImagePageWithTitle(Document doc, byte[] imageBytes, string title)
        {
            var image = Image.GetInstance(imageBytes);
            image.SetAbsolutePosition(0, 0);

            doc.SetPageSize(new Rectangle(image.Width, image.Height + 50));
            doc.SetMargins(0, 0, 0, 0);
            doc.NewPage();

            var table = new PdfPTable(1);
            table.WidthPercentage = 100;
            table.SpacingBefore = 0;

            var titleCell = new PdfPCell(new Paragraph(title, HeaderFont));
            titleCell.FixedHeight = 50;
            titleCell.HorizontalAlignment = Element.ALIGN_CENTER;
            titleCell.VerticalAlignment = Element.ALIGN_MIDDLE;
            titleCell.Border = PdfPCell.NO_BORDER;
            table.AddCell(titleCell);

            var imageCell = new PdfPCell(image);
            // Fixing the cell height to the image height, together with the 50-point title cell,
            // matches the page height set above.
            imageCell.FixedHeight = image.Height;
            imageCell.Border = PdfPCell.NO_BORDER;
            table.AddCell(imageCell);

            doc.Add(table);
        }
    }
}
