/*
 * Stamps PDFs with validation marks and with a preview notice, using PdfMarker. The validation
 * marks are a watermark image, a line of text carrying an access link, and a QR code that encodes
 * the same link. AddValidationMarksAsync creates a marker context from the input, gets the marks
 * from GetValidationMarksAsync, adds them and writes the result. Subclasses can change the set of
 * marks and the margin used for the watermark or the access text through the virtual members.
 * ApplyMarks writes a marker prepared elsewhere and turns library errors into ApiException codes.
 */
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using QRCoder;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Melsano.Pki.Exceptions;
using System.Drawing;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Lengths are in centimetres, because every mark here uses PadesMeasurementUnits.Cm. Opacities are
/// fractions that are multiplied by 255 to get an alpha value. When QRCodeMargin is null, TopMargin
/// and LeftMargin are used in its place.
/// </summary>
public class PdfMarkingOptions
{
    public string? WatermarkBackgroundColor { get; set; }
    public double WatermarkBackgroundOpacity { get; set; }
    public double WhiteOverlayOpacity { get; set; }
    public double QRCodeSize { get; set; }
    public double? QRCodeMargin { get; set; }
    public double LeftMargin { get; set; }
    public double RightMargin { get; set; }
    public double TopMargin { get; set; }
    public double BottomMargin { get; set; }
    public byte[]? WatermarkImageContent { get; set; }
}

public abstract class BasePdfMarkingService : IPdfMarkingService
{
    protected readonly ILogger Logger;
    protected readonly ICustomizableAssetLoader CustomizableAssetLoader;
    private readonly IStringLocalizer<BasePdfMarkingService> baseStringLocalizer;
    /// <summary>
    /// Optional. GetLocalizedString looks a name up here first and falls back to the base localizer
    /// when this is null or lacks the name.
    /// </summary>
    private readonly IStringLocalizer? customStringLocalizer;

    public BasePdfMarkingService(ILogger logger,
        ICustomizableAssetLoader customizableAssetLoader,
        IStringLocalizer<BasePdfMarkingService> baseStringLocalizer,
        IStringLocalizer? customStringLocalizer = null)
    {
        this.Logger = logger;
        this.CustomizableAssetLoader = customizableAssetLoader;
        this.baseStringLocalizer = baseStringLocalizer;
        this.customStringLocalizer = customStringLocalizer;
    }

    /// <summary>
    /// Sizes in centimetres: the watermark strip is 1.8 thick and sits 0.1 from the page edges; the
    /// access text strip is 0.6 thick.
    /// </summary>
    protected const double WatermarkHeight = 1.8;
    protected const double WatermarkMargin = 0.1;
    protected const double AccessTextHeight = 0.6;

    /// <summary>
    /// When bypassMarksIfSigned is true, the filter on the first catch is false, so a
    /// SignedPdfToMarkException is not wrapped by that catch.
    /// </summary>
    public void ApplyMarks(PdfMarker marker, PdfContext context, Stream outputStream, bool bypassMarksIfSigned = false)
    {
        try
        {
            marker.WriteMarks(context, outputStream);
        }
        catch (SignedPdfToMarkException ex) when (!bypassMarksIfSigned)
        {
            throw new ApiException(ErrorCodesV2.SignedPdfCannotBeMarked, "The PDF is already digitally signed. " +
                "Applying marks would invalidate the existing signatures.", ex);
        }
        catch (Pki.InvalidParameterException ex)
        {
            throw new ApiException(ErrorCodesV2.CouldNotMarkPdf, ex.Message, ex);
        }
    }

    /// <summary>
    /// Rewind runs after writing, so the marked content in the temp file is read back from its
    /// start.
    /// </summary>
    public void ApplyMarks(PdfMarker marker, PdfContext context, TempFileReference outputFile, bool bypassMarksIfSigned = false)
    {
        this.ApplyMarks(marker, context, outputFile.Stream, bypassMarksIfSigned);
        outputFile.Rewind();
    }

    /// <summary>
    /// Cancellation is checked only before the context is built and before writing. This path calls
    /// WriteMarks directly, so errors are not translated the way ApplyMarks translates them.
    /// </summary>
    public virtual async Task AddValidationMarksAsync(Stream inStream, PdfMarkingOptions options,
        string accessLink, Stream outStream, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var marker = new PdfMarker();
        var context = marker.CreateContext(inStream);
        (await this.GetValidationMarksAsync(context, options, accessLink)).ForEach(m => marker.AddMark(m));

        ct.ThrowIfCancellationRequested();
        marker.WriteMarks(context, outStream);
    }

    /// <summary>
    /// The three marks are awaited one after another and added to the marker in the order
    /// watermark, access text, QR code.
    /// </summary>
    protected virtual async Task<List<PdfMark>> GetValidationMarksAsync(PdfMarker.Context context, PdfMarkingOptions options, string accessLink) => new()
    {
        await this.GetWatermarkAsync(context, options),
        await this.GetAccessTextMarkAsync(context, options, accessLink),
        await this.GetQRCodeMarkAsync(context, options, accessLink),
    };

    /// <summary>
    /// The watermark defaults to the right margin, while GetAccessTextMarkLocation defaults to the
    /// left one.
    /// </summary>
    protected virtual MarkLocations GetWatermarkLocation(PdfMarker.Context context) => MarkLocations.RightMargin;
    /// <summary>
    /// Values start at 1, so default(MarkLocations) is not a member and would reach the
    /// NotImplementedException arms of the switches.
    /// </summary>
    protected enum MarkLocations { TopMargin = 1, LeftMargin = 2, RightMargin = 3, BottomMargin = 4 }

    protected async Task<PdfMark> GetWatermarkAsync(PdfMarker.Context context, PdfMarkingOptions options)
    {
        var location = this.GetWatermarkLocation(context);
        // An image supplied in options takes precedence. The "watermark" asset is loaded only when
        // options has none.
        var wmImg = options.WatermarkImageContent ??
            (await this.CustomizableAssetLoader.GetRequiredAssetAsync("watermark")).Content;
        // For a side margin, the width is fixed and the height comes from the top and bottom
        // offsets. On a 29.7 cm tall page, a right-margin strip is 1.8 cm wide and 29.7 − 0.1 −
        // 0.1 = 29.5 cm tall.
        var container = location switch
        {
            // using percentages here means the watermark will be stretched depending on the page's width or height
            // using PadesUnit along with Height/Width means the watermark will keep its aspect and just be positioned on the page accordingly
            MarkLocations.RightMargin => new PadesVisualRectangle() { Width = WatermarkHeight, Left = null, Right = WatermarkMargin, Height = null, Top = WatermarkMargin, Bottom = WatermarkMargin },
            MarkLocations.LeftMargin => new PadesVisualRectangle() { Width = WatermarkHeight, Left = WatermarkMargin, Right = null, Height = null, Top = WatermarkMargin, Bottom = WatermarkMargin },
            MarkLocations.TopMargin => new PadesVisualRectangle() { Width = null, Left = WatermarkMargin, Right = WatermarkMargin, Height = WatermarkHeight, Top = WatermarkMargin, Bottom = null },
            MarkLocations.BottomMargin => new PadesVisualRectangle() { Width = null, Left = WatermarkMargin, Right = WatermarkMargin, Height = WatermarkHeight, Top = null, Bottom = WatermarkMargin },
            _ => throw new NotImplementedException(),
        };
        // Side strips are rotated 90° counter-clockwise so the image runs along the long edge of
        // the page.
        var rotation = location switch
        {
            MarkLocations.RightMargin or MarkLocations.LeftMargin => PdfMarkRotation.Degrees90CounterClockwise,
            MarkLocations.TopMargin or MarkLocations.BottomMargin => PdfMarkRotation.None,
            _ => throw new NotImplementedException(),
        };
        return new PdfMark
        {
            PageOption = PdfMarkPageOptions.AllPages,
            MeasurementUnits = PadesMeasurementUnits.Cm,
            BackgroundColor = this.GetWatermarkBackgroundColor(options),
            Container = container,
            Elements = {
                new PdfMarkImage {
                    ImageContent = wmImg,
                    Opacity = 29.41176470588235,
                    Rotation = rotation,
                },
            },
        };
    }

    protected virtual MarkLocations GetAccessTextMarkLocation(PdfMarker.Context context) => MarkLocations.LeftMargin;

    protected Task<PdfMark> GetAccessTextMarkAsync(PdfMarker.Context context, PdfMarkingOptions options, string accessLink)
    {
        var location = this.GetAccessTextMarkLocation(context);
        // In the left and top cases, the strip starts past the QR code. For example, with
        // QRCodeMargin null, TopMargin 1 and QRCodeSize 2.5, the left-margin text gets Top = 1 +
        // 2.5 = 3.5. The right and bottom cases use the plain margins with no QR offset.
        var container = location switch
        {
            MarkLocations.LeftMargin => new PadesVisualRectangle
            {
                Width = AccessTextHeight,
                Left = options.LeftMargin,
                Right = null,
                Height = null,
                // like with the QR code, this is relative to the bottom
                Top = (options.QRCodeMargin ?? options.TopMargin) + options.QRCodeSize,
                Bottom = options.BottomMargin,
            },
            MarkLocations.RightMargin => new PadesVisualRectangle
            {
                Width = AccessTextHeight,
                Left = null,
                Right = options.RightMargin,
                Height = null,
                Top = options.TopMargin,
                Bottom = options.BottomMargin,
            },
            MarkLocations.TopMargin => new PadesVisualRectangle
            {
                Width = null,
                // like with the QR code, this is relative to the bottom
                Left = (options.QRCodeMargin ?? options.LeftMargin) + options.QRCodeSize,
                Right = options.RightMargin,
                Height = AccessTextHeight,
                Top = options.TopMargin,
                Bottom = null,
            },
            MarkLocations.BottomMargin => new PadesVisualRectangle
            {
                Width = null,
                Left = options.LeftMargin,
                Right = options.RightMargin,
                Height = AccessTextHeight,
                Top = null,
                Bottom = options.BottomMargin,
            },
            _ => throw new NotImplementedException(),
        };
        // The rotation follows the same rule as the watermark: vertical for side strips, unrotated
        // for top and bottom.
        var rotation = location switch
        {
            MarkLocations.LeftMargin or MarkLocations.RightMargin => PdfMarkRotation.Degrees90CounterClockwise,
            MarkLocations.TopMargin or MarkLocations.BottomMargin => PdfMarkRotation.None,
            _ => throw new NotImplementedException(),
        };
        var mark = new PdfMark
        {
            PageOption = PdfMarkPageOptions.AllPages,
            MeasurementUnits = PadesMeasurementUnits.Cm,
            Container = container,
            Elements = {
                new PdfMarkText
                {
                    // The localized "ToValidateAccess" string serves as a format string with the
                    // access link substituted at {0}. The mark's background is the translucent
                    // white from GetWhiteOverlayColor.
                    Rotation = rotation,
                    Align = PadesHorizontalAlign.Center,
                    Texts = new() {
                        new PdfTextSection { FontSize = 10, Text = string.Format(this.GetLocalizedString("ToValidateAccess"), accessLink), },
                    },
                },
            },
            BackgroundColor = this.GetWhiteOverlayColor(options),
        };
        return Task.FromResult(mark);
    }

    /// <summary>
    /// The QR code is a square QRCodeSize on each side. The same QRCodeMargin, when set, is used
    /// for both of its offsets.
    /// </summary>
    protected Task<PdfMark> GetQRCodeMarkAsync(PdfMarker.Context context, PdfMarkingOptions options, string accessLink)
    {
        var mark = new PdfMark
        {
            PageOption = PdfMarkPageOptions.AllPages,
            MeasurementUnits = PadesMeasurementUnits.Cm,
            Container = new PadesVisualRectangle() {
                // if not configured, put the QRCode in the bottom left because that's the default
                // location for PDF marks in PAdES
                Top = options.QRCodeMargin ?? options.TopMargin,
                Left = options.QRCodeMargin ?? options.LeftMargin,
                Width = options.QRCodeSize,
                Height = options.QRCodeSize,
            },
            Elements = {
                new PdfMarkImage {
                    // The QR code encodes accessLink with error-correction level L, the lowest
                    // level, which keeps the code small.
                    ImageContent = Util.GenerateQRCode(accessLink, QRCodeGenerator.ECCLevel.L, true),
                },
            },
        };
        return Task.FromResult(mark);
    }

    /// <summary>
    /// This method builds no context and writes from inStream to outStream synchronously.
    /// Cancellation is checked once, before writing, and the returned task is already completed.
    /// </summary>
    public virtual Task AddPreviewOverlayAsync(Stream inStream, Stream outStream, CancellationToken ct)
    {
        var marker = new PdfMarker();
        marker.AddMark(new PdfMark()
        {
            MeasurementUnits = PadesMeasurementUnits.Cm,
            PageOption = PdfMarkPageOptions.AllPages,
            Elements = {
                new PdfMarkText()
                {
                    Texts = [
                        new() {
                            // ToUpper uses the current culture, so the casing of the notice can
                            // depend on the thread's culture.
                            Text = this.GetLocalizedString("PreviewNotice").ToUpper(),
                            FontSize = 32,
                            Color = Color.Red,
                        },
                    ],
                    Opacity = 25,
                    Align = PadesHorizontalAlign.Center,
                    RelativeContainer = new() {
                        Top = 10,
                        Left = 1,
                        Right = 1,
                        Bottom = 10,
                    },
                },
            }
        });

        ct.ThrowIfCancellationRequested();
        marker.WriteMarks(inStream, outStream);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the localized string matching the specified name.
    /// </summary>
    protected string GetLocalizedString(string name) => this.customStringLocalizer is not null && !this.customStringLocalizer[name].ResourceNotFound ? this.customStringLocalizer[name] : this.baseStringLocalizer[name];

    /// <summary>
    /// An opacity of 0.8 gives alpha round(204) = 204. An opacity outside 0–1 yields an alpha
    /// outside 0–255, and Color.FromArgb then throws ArgumentException.
    /// </summary>
    protected Color GetWhiteOverlayColor(PdfMarkingOptions options) =>
        Color.FromArgb(alpha: (int)Math.Round(options.WhiteOverlayOpacity * 255), Color.White);

    protected virtual Color GetWatermarkBackgroundColor(PdfMarkingOptions options) =>
        GetColorFromOpacityAndTargetColorOverWhite(options.WatermarkBackgroundOpacity, Util.GetColor(options.WatermarkBackgroundColor));

    /// <summary>
    /// Finds a translucent color that, drawn at the given opacity over white, looks like the target
    /// color. The target's alpha is forced to 255 first. Each component is computed from the
    /// rounded alpha, so the result matches the alpha actually stored. For target (200, 220, 255)
    /// at 0.5: alpha 128, opacity 0.50196, red 255 − round(55 / 0.50196) = 145, green 255 −
    /// round(69.73) = 185, blue 255.
    /// </summary>
    protected Color GetColorFromOpacityAndTargetColorOverWhite(double opacity, Color targetColorOverWhite)
    {
        targetColorOverWhite = Color.FromArgb(alpha: 255, targetColorOverWhite);
        var alpha = (int)Math.Round(opacity * 255);
        var actualOpacity = alpha / 255d;
        var resultComponents = (new List<byte> { targetColorOverWhite.R, targetColorOverWhite.G, targetColorOverWhite.B })
            .ConvertAll(c => GetColorComponentFromOpacityAndTargetColorOverWhite(actualOpacity, c));
        // negative values mean there is no possible color that achieves the intended effect, so we use the closest
        // approximation (0, or black)
        if (resultComponents.Any(c => c < 0))
        {
            this.Logger.LogWarning("There is no possible color that yields {TargetColorOverWhite} over white with {Opacity} opacity, using approximation",
                targetColorOverWhite, opacity);
            // Components can only go below 0, never above 255, because 255 − target is never
            // negative. Negatives are clamped to 0.
            resultComponents = resultComponents.ConvertAll(c => c >= 0 ? c : 0);
        }
        return Color.FromArgb(alpha, resultComponents[0], resultComponents[1], resultComponents[2]);
    }

    /// <summary>
    /// Solves target = opacity·c + (1 − opacity)·255 for c, which gives c = 255 − (255 − target) /
    /// opacity.
    /// </summary>
    protected static int GetColorComponentFromOpacityAndTargetColorOverWhite(
        double opacity, int targetColorComponentOverWhite) =>
        255 - (int)Math.Round((255 - targetColorComponentOverWhite) / opacity);
}

/// <summary>
/// This is a default implementation of <see cref="IPdfMarkingService"/>.
/// This is the default implementation that TelreTo uses. However, TelreTo can be
/// customized with different implementations.
/// </summary>
public class DefaultPdfMarkingService(
    ILogger<DefaultPdfMarkingService> logger,
    ICustomizableAssetLoader customizableAssetLoader,
    IStringLocalizer<BasePdfMarkingService> baseStringLocalizer) : BasePdfMarkingService(logger, customizableAssetLoader, baseStringLocalizer)
{ }
