/*
 * Builds PDF mark definitions (text watermarks, signature images, initials, authentication stamps
 * and signer text blocks) and writes them onto PDF streams through PdfMarker. Document marks flow
 * from WriteMarksAsync into ConvertToPdfMarkAsync. That method prefetches initials images, then
 * sends each mark by type to a per-type builder, and WriteMarks applies the resulting list in a
 * single marker pass. The watermark entry points each build a one-mark marker whose text comes
 * from configuration or, when that is null, from a localized default. Signer text blocks combine
 * SignerDto fields with VisualRepresentationSettings, localized labels and an identifier handler's
 * formatting. Icon resource names are picked from signer or approver state.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SixLabors.ImageSharp;
using System.Text;

namespace Melsano.Signer.Site.Services;

public class PkiMarkHelper
{
    /// <summary>
    /// Localizer keys for the first line of a signer text block; getUserInfoStr uses the electronic
    /// one when SignerDto.IsElectronic is set, otherwise the digital one.
    /// </summary>
    private const string DigitallySignedResource = "digitally-signed-by";
    private const string ElectronicallySignedResource = "electronically-signed-by";
    private readonly ILogger<PkiMarkHelper> logger;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> generalAppConfig;
    /// <summary>
    /// Stored as the unwrapped options value, read once at construction, unlike the other options
    /// fields, which are read through .Value at each use.
    /// </summary>
    private readonly DocumentDownloadConfig documentDownloadConfig;
    private readonly IOptions<VisualRepresentationConfig> visualRepresentationConfig;
    private readonly BlobStorage blobStorage;
    private readonly IStringLocalizer<PkiMarkHelper> localizer;
    private readonly ICustomizableAssetLoader customizableAssetLoader;
    private readonly IStringLocalizer<SignatureService> signatureServiceLocalizer;
    private readonly AppDbContext dbContext;
    private readonly IStringLocalizer<ErrorModelResource> errorLocalizer;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    public PkiMarkHelper(
        ILogger<PkiMarkHelper> logger,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> generalAppConfig,
        IOptions<VisualRepresentationConfig> visualRepresentationConfig,
        BlobStorage blobStorage,
        IStringLocalizer<PkiMarkHelper> localizer,
        ICustomizableAssetLoader customizableAssetLoader,
        IStringLocalizer<SignatureService> signatureServiceLocalizer,
        AppDbContext dbContext,
        IStringLocalizer<ErrorModelResource> errorLocalizer,
        IdentifierHandlerProvider identifierHandlerProvider,
        IOptions<DocumentDownloadConfig> documentDownloadConfig)
    {
        this.logger = logger;
        this.generalConfig = generalConfig;
        this.generalAppConfig = generalAppConfig;
        this.documentDownloadConfig = documentDownloadConfig.Value;
        this.visualRepresentationConfig = visualRepresentationConfig;
        this.blobStorage = blobStorage;
        this.localizer = localizer;
        this.customizableAssetLoader = customizableAssetLoader;
        this.signatureServiceLocalizer = signatureServiceLocalizer;
        this.dbContext = dbContext;
        this.errorLocalizer = errorLocalizer;
        this.identifierHandlerProvider = identifierHandlerProvider;
    }
    /// <summary>
    /// Without a template, pages the marker creates use A4 portrait; the site name from
    /// GeneralConfig is written as the PDF Author metadata.
    /// </summary>
    public PdfMarker CreateMarker(bool throwIfSignedPdf = false, bool preserveSignatures = true, PdfPageTemplate template = null)
    {
        PdfMarker marker = new()
        {
            ThrowIfSignedPdf = throwIfSignedPdf,
            PreserveSignaturesVisualRepresentation = preserveSignatures,
            NewPagesTemplate = (template == null) ? new PdfPageTemplate
            {
                PageSize = PaperSizes.A4,
                PageOrientation = PageOrientations.Portrait
            } : template,
        };
        marker.AddMetadata("Author", generalConfig.Value.SiteName);
        return marker;
    }
    /// <summary>
    /// Builds a centered 32-point text mark at opacity 10, in relative units with a margin of 1 on
    /// every side, repeated on all pages.
    /// </summary>
    private PdfMark createPdfWatermark(string markText)
    {
        PdfMarkText markElement = new()
        {
            Texts = new List<PdfTextSection>()
            {
                new PdfTextSection() {
                    Text = markText,
                    FontSize = 32
                }
            },
            Opacity = 10,
            Align = PadesHorizontalAlign.Center,
            RelativeContainer = new PadesVisualRectangle() { Top = 1, Left = 1, Right = 1, Bottom = 1 },
            VerticalAlign = PadesVerticalAlign.Center
        };
        PdfMark mark = new PdfMark()
        {
            MeasurementUnits = PadesMeasurementUnits.Relative,
            Elements = new List<PdfMarkElement> { markElement },
            PageOption = PdfMarkPageOptions.All,
        };
        return mark;
    }
    /// <summary>
    /// The configured text wins whenever it is non-null; the localized "StampText" is only the
    /// fallback. The three status watermark methods below follow the same pattern with their own
    /// keys.
    /// </summary>
    public MemoryStream GenerateOriginalFileWatermark(Stream file)
    {
        var marker = createWatermark(generalAppConfig.Value.OriginalFileWatermarkText ?? localizer["StampText"].Value);
        return marker.WriteMarksToStream(file);
    }
    public MemoryStream GenerateCanceledDocumentWatermark(Stream file)
    {
        var marker = createWatermark(documentDownloadConfig.CanceledWatermarkText ?? localizer["CanceledDocStampText"].Value);
        return marker.WriteMarksToStream(file);
    }
    public MemoryStream GenerateExpiredDocumentWatermark(Stream file)
    {
        var marker = createWatermark(documentDownloadConfig.ExpiredWatermarkText ?? localizer["ExpiredDocStampText"].Value);
        return marker.WriteMarksToStream(file);
    }
    public MemoryStream GenerateRefusedDocumentWatermark(Stream file)
    {
        var marker = createWatermark(documentDownloadConfig.RefusedWatermarkText ?? localizer["RefusedDocStampText"].Value);
        return marker.WriteMarksToStream(file);
    }
    /// <summary>
    /// Unlike CreateMarker, this marker gets no page template and no Author metadata, only the
    /// single watermark mark.
    /// </summary>
    private PdfMarker createWatermark(string markText, bool throwIfSignedPdf = false)
    {
        PdfMark watermark = createPdfWatermark(markText);
        PdfMarker marker = new PdfMarker { ThrowIfSignedPdf = throwIfSignedPdf };
        marker.AddMark(watermark);
        return marker;
    }
    public async Task<MemoryStream> WriteMarksAsync(MemoryStream file, List<DocumentMarkDto> marks)
    {
        var pdfMarks = await ConvertToPdfMarkAsync(marks);
        return WriteMarks(file, pdfMarks);
    }
    /// <summary>
    /// When the list is empty the input stream itself is returned untouched, so callers may get
    /// back the same instance they passed in rather than a new stream.
    /// </summary>
    public MemoryStream WriteMarks(MemoryStream file, List<PdfMark> pdfMarks)
    {
        PdfMarker marker = new PdfMarker();

        if (pdfMarks.Any())
        {
            pdfMarks.ForEach(m => marker.AddMark(m));
            return marker.WriteMarksToStream(file);
        }
        return file;
    }
    /// <summary>
    /// Builds one or two PdfMarks per input mark and returns whatever succeeded. A mark whose
    /// conversion throws, including an unsupported type, is logged and left out, so the result can
    /// be shorter than the input.
    /// </summary>
    public async Task<List<PdfMark>> ConvertToPdfMarkAsync(List<DocumentMarkDto> marks, bool convertVisualRepresentation = false, VisualRepresentationSettings visualRepresentationSettings = null, List<SignerDto> signerDtos = null)
    {
        visualRepresentationSettings ??= new VisualRepresentationSettings();
        var pdfMarks = new List<PdfMark>();
        // Initials images are fetched once per distinct (folder, storage id) pair, so a document
        // with many initials marks of the same image downloads it only once. A key whose image
        // cannot be fetched here is logged and left to the per-mark handling below.
        var imagesStorageIdsGrouped = marks.Where(m => m.Type == DocumentMarkType.SignatureInitials).GroupBy(m => (m.ImageBlobStorageFolder, m.ImageStorageId));
        var imageDictionary = new Dictionary<(BlobStorageFolders?, string), byte[]>();
        foreach (var imagesStorageIdGroup in imagesStorageIdsGrouped)
        {
            try
            {
                imageDictionary[imagesStorageIdGroup.Key] = await blobStorage.GetAsync(imagesStorageIdGroup.Key.Item1.Value, imagesStorageIdGroup.Key.Item2);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Error trying to load an initials image ({imagesStorageIdGroup.Key.Item2})");
            }
        }
        foreach (var mark in marks)
        {
            try
            {
                switch (mark.Type)
                {
                    // Visual representation marks are converted only when
                    // convertVisualRepresentation is true; otherwise continue skips them and they
                    // produce no PdfMark.
                    case DocumentMarkType.SignatureVisualRepresentation:
                        if (convertVisualRepresentation)
                        {
                            var signatureVisualRepresentationPdfMark = await GetSignatureVisualRepresentationPdfMarkAsync(mark);
                            // The image mark is added before the text mark is built, so if
                            // addVisualRepresentationTexts throws (for example, signer not found),
                            // the image is kept and only the text is lost.
                            pdfMarks.Add(signatureVisualRepresentationPdfMark);
                            if (!mark.HideSignerInformation)
                            {
                                // Returns null when the mark has no FlowActionId, in which case
                                // only the image is drawn.
                                var signatureVisualRepresentationTextsPdfMark = addVisualRepresentationTexts(mark, signerDtos, visualRepresentationSettings);
                                if (signatureVisualRepresentationTextsPdfMark != null)
                                {
                                    pdfMarks.Add(signatureVisualRepresentationTextsPdfMark);
                                }
                            }
                            break;
                        }
                        continue;
                    case DocumentMarkType.SignatureInitials:
                        pdfMarks.Add(await GetSignatureInitialsPdfMarkAsync(mark, imageDictionary));
                        break;
                    case DocumentMarkType.AuthenticationStamp:
                        pdfMarks.Add(await GetAuthenticationStampPdfMarkAsync(mark));
                        break;
                    default:
                        throw new Exception($"Unsupported document mark type {mark.Type}");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Error trying to create a pdf mark (${mark.Id})");
            }
        }
        return pdfMarks;
    }
    /// <summary>
    /// Falls back to the "pdf-stamp.png" asset when the mark has no storage id, no folder, or
    /// storage returns null. The image is then scaled to fit inside the mark box while keeping its
    /// own aspect ratio.
    /// </summary>
    public async Task<PdfMark> GetSignatureVisualRepresentationPdfMarkAsync(DocumentMarkDto mark)
    {
        byte[] image = null;
        if (!string.IsNullOrEmpty(mark.ImageStorageId))
        {
            if (mark.ImageBlobStorageFolder != null)
            {
                image = await blobStorage.GetAsync(mark.ImageBlobStorageFolder.Value, mark.ImageStorageId);
            }
        }
        if (image == null)//User may not have selected his/her signature image or it cannot be found
        {
            var (defaultLogotype, _) = await customizableAssetLoader.GetRequiredAssetAsync("pdf-stamp.png");
            image = defaultLogotype;
        }
        // Comparing the box ratio with the image ratio picks the limiting side. For a 200x100 box
        // (ratio 2) and a 300x300 image (ratio 1), height is limiting: rendered height 100, width
        // 100. For a 100x100 box and a 400x100 image (ratio 4), width is limiting: rendered width
        // 100, height 100/4 = 25.
        var imageAspectRatio = (double)mark.Width / mark.Height;
        var (imgWidth, imgHeight) = ImageUtil.GetDimensions(image);
        var embeddedImageAspectRatio = (double)imgWidth / imgHeight;
        double imageHeightToRender;
        double imageWidthToRender;

        if (imageAspectRatio > embeddedImageAspectRatio)
        {
            imageHeightToRender = mark.Height;
            imageWidthToRender = (imageHeightToRender * embeddedImageAspectRatio);
        }
        else
        {
            imageWidthToRender = mark.Width;
            imageHeightToRender = (imageWidthToRender / embeddedImageAspectRatio);
        }

        var mk = new PdfMark()
        {
            MeasurementUnits = PadesMeasurementUnits.Absolute,
            Container = new PadesVisualRectangle()
            {
                Left = mark.TopLeftX,
                Top = mark.TopLeftY,
                Height = mark.Height,
                Width = mark.Width
            },
            Elements = new List<PdfMarkElement>()
            {
                 new PdfMarkImage()
                 {
                     // The image rectangle has zero offsets from the bottom and right of the mark
                     // container, so any leftover space from the fit ends up on the top or left
                     // side.
                     ImageContent = image,
                     RelativeContainer = new PadesVisualRectangle()
                     {
                         Bottom = 0,
                         Right = 0,
                         Width = imageWidthToRender, //This makes the image ocuppy the ideal width depending on its aspect ratio.
                         Height = imageHeightToRender //This makes the image ocuppy the ideal height depending on its aspect ratio.
                     },
                 }
            }
        };
        // A null page number applies the mark to every page instead of one.
        if (mark.PageNumber != null)
        {
            mk.PageOptionNumber = mark.PageNumber.Value;
            mk.PageOption = PdfMarkPageOptions.Number;
        }
        else
        {
            mk.PageOption = PdfMarkPageOptions.All;
        }
        return mk;
    }
    /// <summary>
    /// Always uses the "authentication-stamp.png" asset and places it on every page; the mark's
    /// PageNumber is not consulted. The position is given on the image element rather than on a
    /// mark container.
    /// </summary>
    public async Task<PdfMark> GetAuthenticationStampPdfMarkAsync(DocumentMarkDto mark)
    {
        var (image, _) = await customizableAssetLoader.GetRequiredAssetAsync("authentication-stamp.png");
        var mk = new PdfMark()
        {
            MeasurementUnits = PadesMeasurementUnits.Absolute,
            Elements = new List<PdfMarkElement>()
            {
                 new PdfMarkImage()
                 {
                     ImageContent = image,
                     RelativeContainer = new PadesVisualRectangle()
                     {
                         Left = mark.TopLeftX,
                         Top = mark.TopLeftY,
                         Height = mark.Height,
                         Width = mark.Width
                     },
                 }
            },
            PageOption = PdfMarkPageOptions.All
        };
        return mk;
    }
    /// <summary>
    /// Uses the prefetched bytes when present, otherwise downloads them. A download that failed
    /// during prefetch is therefore retried here, and if it fails again the caller logs the error
    /// and drops the mark. ImageBlobStorageFolder must be non-null, since .Value is read directly.
    /// </summary>
    public async Task<PdfMark> GetSignatureInitialsPdfMarkAsync(DocumentMarkDto mark, Dictionary<(BlobStorageFolders?, string), byte[]> imageDictionary)
    {
        if (!imageDictionary.TryGetValue((mark.ImageBlobStorageFolder.Value, mark.ImageStorageId), out var imageBytes))
        {
            imageBytes = await this.blobStorage.GetAsync(mark.ImageBlobStorageFolder.Value, mark.ImageStorageId);
        }
        var mk = new PdfMark()
        {
            MeasurementUnits = PadesMeasurementUnits.Absolute,
            Elements = new List<PdfMarkElement>()
            {
                 new PdfMarkImage()
                 {
                     ImageContent = imageBytes,
                     RelativeContainer = new PadesVisualRectangle()
                     {
                         Left = mark.TopLeftX,
                         Top = mark.TopLeftY,
                         Height = mark.Height,
                         Width = mark.Width
                     },
                 }
            },
            PageOptionNumber = mark.PageNumber ?? 0,
            PageOption = mark.PageNumber != null ? PdfMarkPageOptions.Number : PdfMarkPageOptions.All
        };
        return mk;
    }
    /// <summary>
    /// Finds the signer by FlowActionId and, when the mark also has a SignRuleUserId, by that too,
    /// taking the first match. With no match, or a null or empty signer list, it throws
    /// SignerNotFound. Returns null when the mark has no FlowActionId.
    /// </summary>
    private PdfMark addVisualRepresentationTexts(DocumentMarkDto mark, List<SignerDto> signers, VisualRepresentationSettings visualRepresentationSettings)
    {
        if (mark.FlowActionId.HasValue)
        {
            SignerDto signerDto = null;
            if (signers != null && signers.Count > 0)
            {
                var predicate = signers.Where(s => s.FlowActionId == mark.FlowActionId.Value);
                if (mark.SignRuleUserId.HasValue)
                {
                    predicate = predicate.Where(s => s.SignRuleUserId == mark.SignRuleUserId);
                }
                signerDto = predicate.FirstOrDefault();
            }
            if (signerDto == null)
            {
                throw new ApiException(ErrorCodes.SignerNotFound, errorLocalizer[ErrorCodes.SignerNotFound.ToString()]);
            }

            var container = new PadesVisualRectangle()
            {
                Width = mark.Width,
                Height = mark.Height,
                Left = mark.TopLeftX,
                Top = mark.TopLeftY,
            };

            // The multipliers are percentages of the box size: with a vertical multiplier of 5 and
            // a height of 80, the top and bottom margins are 5 * 80 / 100 = 4.
            var verticalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * mark.Height / 100;
            var horizontalMargin = visualRepresentationConfig.Value.TextHorizontalMarginMultiplier * mark.Width / 100;
            var textContainer = new PadesVisualRectangle()
            {
                Left = horizontalMargin,
                Right = horizontalMargin,
                Top = mark.AlignTextOnTop ? verticalMargin : mark.Height / 2,//middle
                Bottom = verticalMargin
            };
            var userInfoStr = getUserInfoStr(signerDto, visualRepresentationSettings);

            var mk = new PdfMark()
            {
                MeasurementUnits = PadesMeasurementUnits.Absolute,
                PageOption = mark.PageNumber != null ? PdfMarkPageOptions.Number : PdfMarkPageOptions.All,
                PageOptionNumber = mark.PageNumber ?? 0,
                Container = container,
                Elements = new List<PdfMarkElement>()
                {
                    new PdfMarkText() {
                        RelativeContainer = textContainer,
                        VerticalAlign = PadesVerticalAlign.Top,
                        LineSpacing = 1,
                        Texts = new List<PdfTextSection>()
                        {
                            new PdfTextSection() {
                                Style = PdfTextStyle.Regular,
                                Text = userInfoStr,
                                FontSize = mark.FontSize ?? 7
                            },
                        },
                    }
                }
            };
            return mk;
        }
        return null;
    }
    /// <summary>
    /// Builds a newline-separated block in this order: signed-by label, subject name and
    /// identifier, issuer, company, title, then signing date. Each line appears only if its setting
    /// is on and its value is present.
    /// </summary>
    private string getUserInfoStr(SignerDto signerDto, VisualRepresentationSettings visualRepresentationSettings)
    {
        var info = new StringBuilder();
        var identifierHandler = identifierHandlerProvider.GetHandlerOfType(signerDto.IdentifierType);
        // Company details are shown only when the setting is on and both the company name and the
        // company identifier are non-empty.
        bool showCompanyInfo = visualRepresentationSettings.ShowCompanyInformation && !string.IsNullOrEmpty(signerDto.CompanyName) && !string.IsNullOrEmpty(signerDto.CompanyIdentifier);
        // Omitting the owner takes effect only when company info is actually shown, so a signer
        // without company data always keeps their own name and identifier.
        bool omitCompanyOwnerInfo = visualRepresentationSettings.OmitCompanyOwnerInformation && showCompanyInfo;
        info.AppendLine($"{signatureServiceLocalizer[signerDto.IsElectronic ? ElectronicallySignedResource : DigitallySignedResource]}:");
        if (!omitCompanyOwnerInfo)
        {
            if (!string.IsNullOrEmpty(signerDto.SubjectName))
            {
                info.AppendLine(signerDto.SubjectName);
            }
            // The identifier line is written if either the type or the identifier is present. Both
            // the line label and the value formatting come from the handler chosen by
            // IdentifierType.
            if (signerDto.IdentifierType.HasValue || !string.IsNullOrEmpty(signerDto.Identifier))
            {
                info.AppendLine($"{identifierHandler.Name}: {identifierHandler.Format(signerDto.Identifier, true)}");
            }
        }
        if (visualRepresentationSettings.ShowIssuer)
        {
            if (!string.IsNullOrEmpty(signerDto.IssuerName))
            {
                info.AppendLine($"{signatureServiceLocalizer["certificateIssuedBy"]} {signerDto.IssuerName}");
            }
        }
        if (showCompanyInfo)
        {
            // With owner information omitted, the company name stands alone, without the "in
            // behalf of" prefix.
            var behalfOf = visualRepresentationSettings.OmitCompanyOwnerInformation ? string.Empty : $"{signatureServiceLocalizer["certificateInBehalfOf"]} ";
            info.AppendLine($"{behalfOf}{signerDto.CompanyName}");
            info.AppendLine($"{identifierHandler.CompanyIdentifierName}: {identifierHandler.FormatCompanyIdentifier(signerDto.CompanyIdentifier)}");
        }
        if (!string.IsNullOrEmpty(signerDto.Title))
        {
            info.AppendLine(signerDto.Title);
        }
        if (visualRepresentationSettings.ShowSigningDate && signerDto.SigningTime != null)
        {
            // The handler selected for the signer's identifier type also decides the date format,
            // with seconds included.
            var signingDate = identifierHandler.FormatDate(signerDto.SigningTime.Value, includeSeconds: true);
            info.AppendLine($"{localizer["date"]}: {signingDate}");
        }
        return info.ToString();
    }
    private async Task<User> getFlowActionUserAsync(FlowAction flowAction, DocumentMarkDto mark)
    {
        if (flowAction is Entities.Signer signer)
            return await this.dbContext.Users.FirstOrDefaultAsync(u => u.Id == signer.UserId);
        else if (flowAction is Approver approver)
            return await this.dbContext.Users.FirstOrDefaultAsync(u => u.Id == approver.UserId);
        else if (flowAction is SignRule signrule)
        {
            var signruleuser = await this.dbContext.SignRuleUsers
                .Include(sru => sru.User)
                .FirstOrDefaultAsync(sru => sru.Id == mark.SignRuleUserId);
            return signruleuser.User;
        }
        else
            throw new ApiException(ErrorCodes.FormFieldMissing, this.errorLocalizer[ErrorCodes.FormFieldMissing.ToString()].ToString());
    }
    /// <summary>
    /// Order matters: an unsigned signer gets the warning icon before validation is looked at. Null
    /// ValidationResults do not count as invalid, so a signed signer without results gets the ok
    /// icon.
    /// </summary>
    public string GetImageIcon(SignerDto signer, bool isDarkVersion = false)
    {
        if (!signer.Signed)
            return isDarkVersion ? "Images.warning-icon-dark.png" : "Images.warning-icon.png";
        if (signer.ValidationResults?.IsValid == false)
            return isDarkVersion ? "Images.not-ok-icon-dark.png" : "Images.not-ok-icon.png";
        return isDarkVersion ? "Images.ok-icon-dark.png" : "Images.ok-icon.png";
    }
    /// <summary>
    /// Any status other than Approved or Refused maps to the warning icon.
    /// </summary>
    public string GetImageIcon(ApproverDto approver)
    {
        if (approver.Status == ActionStatus.Approved)
            return "Images.ok-icon.png";
        if (approver.Status == ActionStatus.Refused)
            return "Images.not-ok-icon.png";

        return "Images.warning-icon.png";
    }
}
