/*
 * Adds a small text label beside the QR code that the base marking service puts on the validation
 * results page, with a portrait or a landscape layout chosen by the shape of the first page.
 * GetValidationMarksAsync takes the base marks and appends one text mark, and isLandscape decides
 * which of the two builders runs. Both builders place their box from the same margin and QR code
 * size options, in centimeters, with QRCodeMargin taking priority over the ordinary page margins
 * when it is set.
 */
namespace Melsano.TelreTo.Site.Services.Custom.Privetra;

using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

/// <summary>
/// Implements PDF marking for PRIVETRA.
/// </summary>
public class PrivetraPdfMarkingService : BasePdfMarkingService
{
    /// <summary>
    /// Localization methods.
    /// </summary>
    private readonly IStringLocalizer<PrivetraPdfMarkingService> stringLocalizer;

    /// <summary>
    /// Text padding around QR Code.
    /// </summary>
    private const double QRCodeTextPadding = 0.1;

    /// <summary>
    /// Initializes a new instance of the <see cref="PrivetraPdfMarkingService"/> class.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="customizableAssetLoader"></param>
    /// <param name="baseStringLocalizer"></param>
    /// <param name="stringLocalizer"></param>
    public PrivetraPdfMarkingService(
        Microsoft.Extensions.Logging.ILogger<PrivetraPdfMarkingService> logger,
        ICustomizableAssetLoader customizableAssetLoader,
        IStringLocalizer<BasePdfMarkingService> baseStringLocalizer,
        IStringLocalizer<PrivetraPdfMarkingService>? stringLocalizer = null)
        : base(logger, customizableAssetLoader, baseStringLocalizer, stringLocalizer)
    {
        // The same localizer is also handed to the base constructor; this copy is kept for the two
        // label lookups in the builders below.
        this.stringLocalizer = stringLocalizer!;
    }

    /// <summary>
    /// Gets the PDF marks for the validation results page.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="options"></param>
    /// <param name="accessLink"></param>
    /// <returns></returns>
    protected override async Task<List<PdfMark>> GetValidationMarksAsync(PdfMarker.Context context, PdfMarkingOptions options, string accessLink)
    {
        // The base marks are taken as they are, and the label is only appended to that list, so
        // exactly one extra mark is added per call.
        var result = await base.GetValidationMarksAsync(context, options, accessLink);

        result.Add(
            isLandscape(context)
            ? getLandscapeQRCodeTextMark(options)
            : getPortraitQRCodeTextMark(options));

        return result;
    }

    /// <summary>
    /// Determines if the first page is landscape.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    private bool isLandscape(PdfMarker.Context context)
    {
        try
        {
            // Page numbers here start at 1, so this reads the first page, and its orientation is
            // applied to the label on every page.
            var dims = context.GetPageDimensions(1, PadesMeasurementUnits.PdfPoints);
            // The comparison is strict, so a square page counts as portrait. An A4 page turned
            // sideways, about 842 by 595 points, gives landscape.
            return dims.Width > dims.Height;
        }
        catch (Exception ex)
        {
            // Any failure to read the dimensions is logged as a warning instead of being rethrown,
            // so marking still finishes with the portrait label.
            Logger.LogWarning(EventIds.LandscapeDetectionError, ex, "Error attempting to detect page orientation, assuming portrait");
            return false;
        }
    }

    /// <summary>
    /// Gets the QR code marking for portrait orientation.
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    private PdfMark getPortraitQRCodeTextMark(PdfMarkingOptions options)
    {
        // The box sits directly below the QR code, with the same width and half its height. With
        // QRCodeMargin unset, TopMargin 1, LeftMargin 1 and QRCodeSize 2, it gets Top 3, Left 1,
        // Width 2 and Height 1.
        var textContainer = new PdfMark
        {
            PageOption = PdfMarkPageOptions.AllPages,
            MeasurementUnits = PadesMeasurementUnits.Centimeters,
            Container = new PadesVisualRectangle
            {
                Top = (options.QRCodeMargin ?? options.TopMargin) + options.QRCodeSize,
                Left = options.QRCodeMargin ?? options.LeftMargin,
                Width = options.QRCodeSize,
                Height = options.QRCodeSize / 2
            },
            BackgroundColor = GetWhiteOverlayColor(options),
            Elements =
            {
                new PdfMarkText
                {
                    // The text is centered inside the box, with a 0.1 inset on every side from
                    // QRCodeTextPadding.
                    Align = PadesHorizontalAlign.Center,
                    VerticalAlign = PadesVerticalAlign.Center,
                    Texts = new List<PdfTextSection>
                    {
                        new PdfTextSection { FontSize = 7, Text = stringLocalizer["ValidateHerePortrait"] }
                    },
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Left = QRCodeTextPadding,
                        Top = QRCodeTextPadding,
                        Right = QRCodeTextPadding,
                        Bottom = QRCodeTextPadding,
                    },
                }
            }
        };
        return textContainer;
    }

    /// <summary>
    /// Gets the QR code marking for landscape orientation.
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    private PdfMark getLandscapeQRCodeTextMark(PdfMarkingOptions options)
    {
        // The box starts at the right edge of the QR code and lines up with its top, with a fixed
        // size of 4 by 0.5. With QRCodeMargin 0.5 and QRCodeSize 2, it gets Left 2.5 and Top 0.5.
        var textContainer = new PdfMark
        {
            PageOption = PdfMarkPageOptions.AllPages,
            MeasurementUnits = PadesMeasurementUnits.Centimeters,
            Container = new PadesVisualRectangle
            {
                Left = (options.QRCodeMargin ?? options.LeftMargin) + options.QRCodeSize,
                Top = options.QRCodeMargin ?? options.TopMargin,
                Width = 4,
                Height = 0.5
            },
            BackgroundColor = GetWhiteOverlayColor(options),
            Elements =
            {
                new PdfMarkText
                {
                    // The text is aligned to the top left and begins with "<< " so it points back
                    // toward the QR code. Only the left side gets the 0.1 inset.
                    Align = PadesHorizontalAlign.Left,
                    VerticalAlign = PadesVerticalAlign.Top,
                    Texts = new List<PdfTextSection>
                    {
                        new PdfTextSection { FontSize = 7, Text = "<< " + stringLocalizer["ValidateHereLandscape"] }
                    },
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Left = QRCodeTextPadding,
                        Right = 0,
                        Top = 0,
                        Bottom = 0,
                    },
                }
            }
        };
        return textContainer;
    }
}
