/*
 * Adds one extra text mark to the validation marks that the base PDF marking service builds,
 * placing the localized "ValidateHere" text on every page. The base list is built first and the
 * new mark is appended at its end.
 */
using Melsano.Abstractions;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Custom.Rib
{
    public class RibPdfMarkingService : BasePdfMarkingService
    {
        /// <summary>
        /// Kept here as well as passed to the base so that this class can read its own
        /// "ValidateHere" entry.
        /// </summary>
        private readonly IStringLocalizer<RibPdfMarkingService> stringLocalizer;


        public RibPdfMarkingService(ILogger<RibPdfMarkingService> logger
            , ICustomizableAssetLoader customizableAssetLoader
            , IStringLocalizer<BasePdfMarkingService> baseStringLocalizer
            , IStringLocalizer<RibPdfMarkingService> stringLocalizer
        ) : base(logger, customizableAssetLoader, baseStringLocalizer, stringLocalizer)
        {
            this.stringLocalizer = stringLocalizer;
        }



        /// <summary>
        /// The base marks are awaited first, so the returned list holds them in base order,
        /// followed by the QR-code text mark as the last element.
        /// </summary>
        protected override async Task<List<PdfMark>> GetValidationMarksAsync(PdfMarker.Context context, PdfMarkingOptions options, string accessLink)
        {
            var marks = await base.GetValidationMarksAsync(context, options, accessLink);

            marks.Add(getQRCodeTextMark());

            return marks;
        }



        /// <summary>
        /// Builds a new mark on each call, with a fixed container of Top 0.7, Left 4.6, Right 1 and
        /// Height 1, so every document gets the same placement.
        /// </summary>
        private PdfMark getQRCodeTextMark()
        {
            // Container values are in centimeters.
            var mark = new PdfMark()
            {
                PageOption = PdfMarkPageOptions.AllPages,
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                Container = new PadesVisualRectangle()
                {
                    Top    = 0.7,
                    Left   = 4.6,
                    Right  = 1,
                    Height = 1
                }
            };

            mark.Elements.Add(
                new PdfMarkText()
                {
                    Texts = new List<PdfTextSection>()
                    {
                        new ()
                        {
                            // The localized value is used as a format string with no arguments, so
                            // any literal braces in the translation must be doubled.
                            FontSize = 15,
                            Text = string.Format(stringLocalizer["ValidateHere"]),
                        },
                    }
                }
            );


            return mark;
        }
    }
}
