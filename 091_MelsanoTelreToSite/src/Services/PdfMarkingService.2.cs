/*
 * Stamps every page of a PDF with marks built through the Melsano PDF marker and streams the
 * result from an input stream to an output stream. The validation path loads a "watermark" asset
 * and localized text, then stacks three marks: a translucent image band on the right, vertical
 * text carrying the access link, and a QR code of the same link. The preview path adds one large
 * red translucent notice. Each call creates its own marker, so calls share only the injected asset
 * loader and localizer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Localization;
using QRCoder;

namespace Melsano.TelreTo.Site.Services {

    /// <summary>
    /// Each method fills a new marker with marks and writes it once; no mark state is kept between
    /// calls.
    /// </summary>
    public class PdfMarkingService {

        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly IStringLocalizer<PdfMarkingService> stringLocalizer;

        public PdfMarkingService(
            ICustomizableAssetLoader customizableAssetLoader,
            IStringLocalizer<PdfMarkingService> stringLocalizer
        ) {
            this.customizableAssetLoader = customizableAssetLoader;
            this.stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// The access link is used twice: placed into the localized "ToValidateAccess" text and
        /// encoded as a QR code. All marks are collected first and applied in the single write at
        /// the end.
        /// </summary>
        public async Task AddValidationMarksAsync(Stream inStream, string accessLink, Stream outStream) {

            PdfMarker marker = new PdfMarker();

            // Only the asset bytes are used; the second tuple value is discarded.
            var (watermarkContent, _) = await customizableAssetLoader.GetRequiredAssetAsync("watermark");

            // Defines the container 0.1 cm from the top, 0.1 cm from the right and 1.8 cm wide
            var watermarkMark = new PdfMark() {
                PageOption = PdfMarkPageOptions.AllPages,
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                BackgroundColor = System.Drawing.Color.FromArgb(75, 224, 234, 249),
                Container = new PadesVisualRectangle {
                    Top = 0.1,
                    Bottom = 0.1,
                    Right = 0.1,
                    Width = 1.8
                },
                Elements = {
                    // The mark's elements position themselves in relation to the container (except for absolute positioned elements)
                    new PdfMarkImage {
                        // Rotated 90 degrees clockwise so the image fits the narrow 1.8 cm
                        // vertical band.
                        ImageContent = watermarkContent,
                        Opacity = 29.41176470588235,
                        Rotation = PdfMarkRotation.Clockwise90
                    },
                }
            };
            marker.AddMark(watermarkMark);

            // The text strip starts 0.4 cm from the left and is 1.0 cm wide, so it ends 1.4 cm in;
            // it stops 1.8 cm from the bottom.
            var textMark = new PdfMark() {
                PageOption = PdfMarkPageOptions.AllPages,
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                Container = new PadesVisualRectangle {
                    Top = 0.1,
                    Bottom = 1.8,
                    Left = 0.4,
                    Width = 1.0,
                },
                Elements = {
                    // The mark's elements position themselves in relation to the container (except for absolute positioned elements)
                    new PdfMarkText {
                        // The localized resource must hold a {0} placeholder for the link;
                        // string.Format throws if it has a higher index, and the link is omitted
                        // if it has none.
                        Rotation = PdfMarkRotation.Clockwise90,
                        Texts = new List<PdfTextSection> {
                            new PdfTextSection {FontSize = 10, Text = string.Format(stringLocalizer["ToValidateAccess"], accessLink)},
                        }
                    }
                }
            };
            marker.AddMark(textMark);

            // A 1.8 cm square placed 2.6 cm from the left, clear of the text strip that ends at
            // 1.4 cm.
            var qrCodeMark = new PdfMark() {
                PageOption = PdfMarkPageOptions.AllPages,
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                Container = new PadesVisualRectangle {
                    Top = 0.4,
                    Left = 2.6,
                    Width = 1.8,
                    Height = 1.8
                },
                Elements = {
                    // The mark's elements position themselves in relation to the container (except for absolute positioned elements)
                    new PdfMarkImage
                    {
                        ImageContent = generateQRCode(accessLink)
                    }
                }
            };
            marker.AddMark(qrCodeMark);

            // Reads the whole input and writes the marked copy; marks added after this call would
            // not appear.
            marker.WriteMarks(inStream, outStream);
        }

        /// <summary>
        /// Adds an overlay indicating that the document is a preview
        /// </summary>
        public Task AddPreviewOverlayAsync(Stream inStream, Stream outStream) {
            PdfMarker marker = new PdfMarker();

            // No Container is set here; the text element places itself with its own
            // RelativeContainer, inset 10 cm top and bottom and 1 cm at the sides, and is centered
            // horizontally.
            var overlayMark = new PdfMark {
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                PageOption = PdfMarkPageOptions.AllPages,
                Elements = {
                    new PdfMarkText {
                        Texts = new List<PdfTextSection> {
                            new PdfTextSection {
                                // Upper-casing uses the current culture.
                                Text = stringLocalizer["PreviewNotice"].Value.ToUpper(),
                                FontSize = 32,
                                Color = System.Drawing.Color.Red
                            },
                        },
                        Opacity = 25,
                        Align = PadesHorizontalAlign.Center,
                        RelativeContainer = new PadesVisualRectangle {
                            Top = 10, Left = 1, Right = 1, Bottom = 10
                        }
                    }
                }
            };
            marker.AddMark(overlayMark);

            marker.WriteMarks(inStream, outStream);

            // The marking runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Encodes data with the lowest error-correction level and renders it as bitmap bytes at 10
        /// pixels per module; the generator, data and renderer are all disposed on return.
        /// </summary>
        private byte[] generateQRCode(string data) {
            using QRCodeGenerator qrGenerator = new QRCodeGenerator();
            using var qrCodeData = qrGenerator.CreateQrCode(data, QRCodeGenerator.ECCLevel.L);
            using var qrCode = new BitmapByteQRCode(qrCodeData);
            return qrCode.GetGraphic(10);
        }
    }
}
