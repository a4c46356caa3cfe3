/*
 * Renders an authenticity declaration stamp as a 1110×190 PNG with an optional logo at the left, a
 * bordered text block and a QR code at the right that encodes the document's validation link. The
 * public entry point serializes rendering, builds the QR code with QRCoder, then composes
 * everything in ImageSharp. The border and text are drawn with SkiaSharp on a transparent layer
 * that is laid over the background. Font sizes for the body and footer are found by shrinking from
 * 18 until the measured text fills a fixed number of lines.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Util;
using Microsoft.Extensions.Options;
using QRCoder;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SkiaSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using DrawPoint = SixLabors.ImageSharp.PointF;
using Image = SixLabors.ImageSharp.Image;
using Melsano.Spa.Engine.Configuration;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services;

public class AuthenticationSignatureHelper : IAuthenticationSignatureHelper
{
    /// <summary>
    /// Wrap width used when drawing text; measurement in getExpectedFontSize uses the narrower
    /// SafeLineWidth, so the 30-pixel difference leaves room for the whole-word breaks drawText
    /// makes.
    /// </summary>
    private const float LineWidth = 740;
    private const float SafeLineWidth = 710;
    private const string DefaultFontName = "Arial";
    private const float DefaultFontSize = 18;
    private const float FontSizeStep = .5f;
    /// <summary>
    /// Number of lines the declaration body must occupy; getExpectedFontSize shrinks the font until
    /// the measured text needs exactly this many.
    /// </summary>
    private const float ContentLines = 3;
    private const float BottomLines = 1;
    private const int QrCodeSize = 150;
    /// <summary>
    /// Also used as the horizontal shift: without a logo, text starts 160 pixels further left and
    /// wraps 160 pixels wider.
    /// </summary>
    private const int LogoSize = 160;

    private readonly Uri siteUri;
    private readonly Uri validationUri;
    private readonly IVerificationCodeFormatter verificationCodeFormatter;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly ITimeService timeService;
    private readonly ExceptionBuilder exception;

    public AuthenticationSignatureHelper(IVerificationCodeFormatter verificationCodeFormatter, IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appGeneralConfig, ITimeService timeService, ExceptionBuilder exception)
    {
        this.verificationCodeFormatter = verificationCodeFormatter;
        this.generalConfig = generalConfig;
        this.timeService = timeService;
        this.exception = exception;

        siteUri = new Uri(generalConfig.Value.SiteUrl);
        // Only the AbsolutePath of this URI is used later; the scheme and host always come from
        // siteUri.
        validationUri = appGeneralConfig.Value.GetDocumentValidationUri(generalConfig.Value);
    }

    /// <summary>
    /// Static, so every instance shares it and only one render runs at a time in the process.
    /// </summary>
    private static readonly object renderLock = new object();

    public byte[] GetAuthenticationVisualRepresentationImage(string name, string identifier, AuthenticationProfile authProfile, string documentKey, byte[] logo)
    {
        lock (renderLock)
        {
            return renderAuthenticationVisualRepresentationImage(name, identifier, authProfile, documentKey, logo);
        }
    }

    private byte[] renderAuthenticationVisualRepresentationImage(string name, string identifier, AuthenticationProfile authProfile, string documentKey, byte[] logo)
    {
        var formattedDocumentKey = verificationCodeFormatter.Format(documentKey);
        // The relative part starts with the validation path, so it replaces any path in siteUri
        // and keeps only its scheme, host and port, e.g. site root plus "/validate/ABC-123" if
        // that were the path and formatted key.
        var verificationLinkUrl = new Uri(siteUri, validationUri.AbsolutePath + "/" + formattedDocumentKey);

        // Generate QR Code
        byte[] qrCode = null;
        using (var qrCodeGenerator = new QRCodeGenerator())
        {
            using var qrCodeData = qrCodeGenerator.CreateQrCode(verificationLinkUrl.AbsoluteUri, QRCodeGenerator.ECCLevel.M, false);
            using var qrCodeGen = new PngByteQRCode(qrCodeData);
            // Ten pixels per module; the result is resized to QrCodeSize before drawing.
            qrCode = qrCodeGen.GetGraphic(10);
        }

        Image logoImage = null;
        // A null or empty logo array means no logo, which also moves the text left in drawTexts.
        if (logo is not null && logo.Length != 0)
            logoImage = Image.Load(logo);

        Image qrCodeImage = Image.Load(qrCode);

        using var stream = new MemoryStream();
        using Image<Rgba32> background = new Image<Rgba32>(1110, 190);
        
            qrCodeImage.Mutate(qrContext =>
            {
                background.Mutate(context =>
                {
                    // Operations apply in order, so the white fill comes first and everything
                    // later is drawn over it.
                    context.BackgroundColor(SixLabors.ImageSharp.Color.White);
                    var hasLogo = logoImage is not null;

                    // Logo
                    if (hasLogo)
                        context.DrawImage(logoImage, new SixLabors.ImageSharp.Point(15, 15), 1);

                    // QR Code Size
                    qrContext.Resize(QrCodeSize, QrCodeSize);

                    // Draw QR Code
                    context.DrawImage(qrCodeImage, new SixLabors.ImageSharp.Point(940, 20), 1);

                    // Lines and texts are drawn with SkiaSharp on a transparent layer laid over the background.
                    using var layer = paint(background.Width, background.Height, canvas => { drawLines(canvas); drawTexts(canvas, name, identifier, authProfile, hasLogo); });
                    context.DrawImage(layer, new SixLabors.ImageSharp.Point(0, 0), 1);

                    // Saved after every drawing step so the PNG holds all of them; the stream is
                    // read after both Mutate calls return.
                    background.Save(stream, PngFormat.Instance);
                });
            });
        return stream.ToArray();
    }

    /// <summary>
    /// Maps professional-council authenticator types to the initials printed in the declaration;
    /// several types share initials (CREA, DRT, CRDD), and any other type yields null so the caller
    /// falls back to authenticatorTypeProfession.
    /// </summary>
    private static string authenticatorTypeInitials(AuthenticatorType type) => type switch
    {
        AuthenticatorType.Oab               => "OAB",
        AuthenticatorType.CRC               => "CRC",
        AuthenticatorType.Crm               => "CRM",
        AuthenticatorType.Crmv              => "CRMV",
        AuthenticatorType.Cfjb              => "CFJB/CFJ",
        AuthenticatorType.Creci             => "CRECI",
        AuthenticatorType.Susep             => "SUSEP",
        AuthenticatorType.Corecon           => "CORECON",
        AuthenticatorType.CreaGeologist     => "CREA",
        AuthenticatorType.CreaMineNeg       => "CREA",
        AuthenticatorType.CreaMineEng       => "CREA",
        AuthenticatorType.ConfeConre        => "CONFE/CONRE",
        AuthenticatorType.Sbm               => "SBM",
        AuthenticatorType.Crf               => "CRF",
        AuthenticatorType.Crefito           => "CREFITO",
        AuthenticatorType.Crfa              => "CRFa",
        AuthenticatorType.Crn               => "CRN",
        AuthenticatorType.Crp               => "CRP",
        AuthenticatorType.DrtJustica        => "DRT",
        AuthenticatorType.Crq               => "CRQ",
        AuthenticatorType.DrtMTE            => "DRT",
        AuthenticatorType.Confere           => "CONFERE",
        AuthenticatorType.Fns               => "FNS",
        AuthenticatorType.Abs               => "ABS",
        AuthenticatorType.CfoCro            => "CFO/CRO",
        AuthenticatorType.CfaCra            => "CFA/CRA",
        // AuthenticatorType.AssistenteAssessor is not a Health Care Professional there is no council
        AuthenticatorType.Cht               => "CHT",
        AuthenticatorType.Crbm              => "CRBM",
        AuthenticatorType.CfbioCrbio        => "CFBio/CRBio",
        AuthenticatorType.CrddDirector      => "CRDD",
        AuthenticatorType.CrddProfessor     => "CRDD",
        AuthenticatorType.Confef            => "CONFEF",
        AuthenticatorType.Coren             => "COREN",
        _                                   => null
    };

    /// <summary>
    /// Covers the types that have a profession but no council; a type that is null here and in
    /// authenticatorTypeInitials fails the assertion in drawTexts.
    /// </summary>
    private static string authenticatorTypeProfession(AuthenticatorType type) => type switch
    {
        AuthenticatorType.SecretarioGeral   => "Secretário(a) Geral",
        AuthenticatorType.AssistenteAssessor=> "Assistente/Assessor",
        _ => null
    };

    private void drawTexts(SKCanvas canvas, string name, string identifier, AuthenticationProfile authProfile, bool hasLogo)
    {
        var text                 = "DECLARAÇÃO DE AUTENTICIDADE";
        var font                 = SystemFonts.CreateFont(DefaultFontName, DefaultFontSize);
        var now                  = timeService.GetDateNow();
        // 185 with a logo, 25 without (185 − 160), so the text takes the logo's space.
        var horizontalOrigin     = 185 - (hasLogo ? 0 : LogoSize);
        var extraLineWidthLength = hasLogo ? 0 : LogoSize;
        var wrappingLengthValue  = LineWidth + extraLineWidthLength;

        // Title at the default size, centred vertically on y=40 with a logo or y=25 without.
        drawText(canvas, text, font, wrappingLengthValue, new DrawPoint(horizontalOrigin, hasLogo ? 40 : 25));

        var authInitials = authenticatorTypeInitials(authProfile.Type);
        var authProfession = authenticatorTypeProfession(authProfile.Type);

        var formattedIdentifier  = Formatter.Cpf(identifier);
        // The type must map to council initials or to a profession, otherwise an
        // AuthenticatorValidationFailed error is raised with the type.
        exception.Assert(authInitials != null || authProfession != null, ErrorCodes.AuthenticatorValidationFailed, authProfile.Type);

        string contentText;

        if(authInitials != null)
        {
            // Council wording needs the registration number and its emission date; a missing value
            // raises AuthenticatorInformationMissing before Value is read.
            exception.Assert(!string.IsNullOrEmpty(authProfile.Document) && authProfile.DocumentEmissionDate.HasValue, ErrorCodes.AuthenticatorInformationMissing, authProfile.Type);
            // The "/" in a custom format is the current culture's date separator.
            var emissionDate = authProfile.DocumentEmissionDate.Value.ToString("dd/MM/yyyy");
            contentText = $"Eu {name}, com inscrição ativa no(a) {authInitials}/{authProfile.Uf} sob o nº {authProfile.Document}, expedida em {emissionDate}"
                                                    + $", inscrito no CPF nº {formattedIdentifier}"
                                                    + ", DECLARO, sob as penas da Lei penal e, sem prejuízo das sanções administrativas e cíveis, que este documento é autêntico e condiz com o original.";
        }
        else
        {
            // Company name and CNPJ are each added only when non-empty, so either can appear
            // without the other.
            var companyLine = !string.IsNullOrEmpty(authProfile.CompanyName) ? $" na empresa {authProfile.CompanyName}" : "";
            var companyIdentifierLine = !string.IsNullOrEmpty(authProfile.CompanyIdentifier) ? $", CNPJ: {authProfile.CompanyIdentifier}" : "";
            contentText = $"Eu {name}, exercendo a profissão de {authProfession}{companyLine}{companyIdentifierLine}"
                                                + $", portador(a) do CPF nº {formattedIdentifier}"
                                                + ", DECLARO, sob as penas da Lei penal e, sem prejuízo das sanções administrativas e cíveis, que este documento é autêntico e condiz com o original.";

        }
        // The returned line height is the measured box height times the line count and sets where
        // the footer goes.
        var (newFont, lineHeight) = getExpectedFontSize(contentText, ContentLines, hasLogo);
        drawText(canvas, contentText, newFont, wrappingLengthValue, new DrawPoint(horizontalOrigin, 90));

        var documentData = "";
        // Footer reads "Company:CNPJ Em <now>", or "Company Em <now>" without a CNPJ, or just "Em
        // <now>" without a company.
        if (!string.IsNullOrEmpty(authProfile.CompanyName))
            documentData = $"{authProfile.CompanyName}{(!String.IsNullOrEmpty(authProfile.CompanyIdentifier) ? ":" + authProfile.CompanyIdentifier : "")} ";
        documentData = $"{documentData}Em {now}";

        var (contentSmallFont, _) = getExpectedFontSize(documentData, BottomLines, hasLogo);
        // The footer is sized to one line and centred one body-height below the body's centre at
        // y=90.
        drawText(canvas, documentData, contentSmallFont, wrappingLengthValue, new DrawPoint(horizontalOrigin, 90 + lineHeight));
    }

    private void drawLines(SKCanvas canvas)
    {
        using var blackPen = new SKPaint { Color = SKColors.Black, StrokeWidth = 1, Style = SKPaintStyle.Stroke };
        // Four lines form a border inset 5 pixels from each edge of the 1110×190 image.
        canvas.DrawLine(5, 5, 1105, 5, blackPen);
        canvas.DrawLine(1105, 5, 1105, 185, blackPen);
        canvas.DrawLine(5, 185, 1105, 185, blackPen);
        canvas.DrawLine(5, 5, 5, 185, blackPen);
    }

    /// <summary>
    /// Draws on a transparent layer of the given size (SkiaSharp) and returns it as an image to lay over another.
    /// </summary>
    private static Image paint(int width, int height, Action<SKCanvas> draw)
    {
        // Unpremultiplied RGBA so the transparent areas stay transparent when the PNG is loaded
        // back into ImageSharp.
        using var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Transparent);
            draw(canvas);
        }
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        // The PNG bytes are decoded into a new ImageSharp image the caller owns and disposes.
        return Image.Load(png.ToArray());
    }

    /// <summary>
    /// Black text in the font's family and size, wrapped at the given length (words kept whole), its lines
    /// vertically centred on the origin.
    /// </summary>
    private static void drawText(SKCanvas canvas, string text, Font font, float wrappingLength, DrawPoint origin)
    {
        // Only the family name and size are taken from the ImageSharp font; Skia resolves the
        // family itself.
        using var typeface = SKTypeface.FromFamilyName(font.Family.Name);
        using var skFont = new SKFont(typeface, font.Size);
        using var brush = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        var lines = new List<string>();
        var line = "";
        foreach (var word in text.Split(' '))
        {
            var candidate = line.Length == 0 ? word : line + " " + word;
            // Greedy wrap: a word goes to a new line only when the current line is non-empty, so a
            // word wider than the limit still sits alone on its own line.
            if (line.Length > 0 && skFont.MeasureText(candidate) > wrappingLength)
            {
                lines.Add(line);
                line = word;
            }
            else
            {
                line = candidate;
            }
        }
        // The last partial line is always added, so empty text yields one empty line.
        lines.Add(line);
        var lineHeight = skFont.Spacing;
        // Centres the block on origin.Y, e.g. three lines with 20 spacing around y=90 start at 60
        // and occupy 60–120.
        var top = origin.Y - lineHeight * lines.Count / 2;
        for (var i = 0; i < lines.Count; i++)
        {
            // Skia's Ascent is negative, so subtracting it moves the baseline down from each
            // line's top by the font's ascent.
            canvas.DrawText(lines[i], origin.X, top + lineHeight * i - skFont.Metrics.Ascent, SKTextAlign.Left, skFont, brush);
        }
    }

    private (Font expectedFont, float lineHeight) getExpectedFontSize(string content, float expectedLines, bool hasLogo)
    {
        Font newFont;
        float lineHeight;
        float actualLines;
        // Starts half a step above the default because the loop decrements before measuring, so
        // the first size tried is 18.
        var fontSize = DefaultFontSize + FontSizeStep;
        var wrappingLengthValue = SafeLineWidth + (hasLogo ? 0 : LogoSize);

        do
        {
            fontSize -= FontSizeStep;
            newFont = SystemFonts.CreateFont(DefaultFontName, fontSize);

            var textOptions = new TextOptions(newFont);
            var textBoundaries = ImageUtil.MeasureTextLineBox(content, textOptions);
            // Line count is the measured width divided by the wrap width, rounded up, e.g. 2200 /
            // 710 → 4 at size 18; shrinking until the width is at most 2130 gives 3.
            actualLines = (float)Math.Ceiling(textBoundaries.Width / wrappingLengthValue);
            lineHeight = textBoundaries.Height * actualLines;

        } while (actualLines != expectedLines);

        return (newFont, lineHeight);
    }
}
