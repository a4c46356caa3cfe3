/*
 * Turns document mark records into PDF marks and writes them into PDF streams. Marks can be
 * full-page watermarks, signature images with signer text, initials images and authentication
 * stamps. ConvertToPdfMarkAsync fetches each distinct initials image once, then sends each mark to
 * a builder chosen by its type, logging and skipping any mark that fails. WriteMarks and
 * WriteMarksAsync then apply the result through a PdfMarker. The watermark methods each build a
 * one-mark marker whose text comes from configuration, or from a localized fallback when that
 * setting is null. All injected services are held in readonly fields, so no state carries over
 * between calls.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Pdfs;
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
using System.Text;
using DocumentMark = Melsano.Signer.Site.Entities.DocumentMark;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Stateless apart from its injected services; every public method builds its marks or markers
/// afresh on each call.
/// </summary>
public class PkiMarkHelper
{
    private readonly ILogger<PkiMarkHelper> logger;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> generalAppConfig;
    /// <summary>
    /// Unwrapped once at construction, unlike the other options, which are kept as IOptions and
    /// read through Value on each use.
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
    private readonly SocialNameFormatter socialNameFormatter;

    public PkiMarkHelper(ILogger<PkiMarkHelper> logger, IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> generalAppConfig,
        IOptions<VisualRepresentationConfig> visualRepresentationConfig, BlobStorage blobStorage, IStringLocalizer<PkiMarkHelper> localizer,
        ICustomizableAssetLoader customizableAssetLoader, IStringLocalizer<SignatureService> signatureServiceLocalizer, AppDbContext dbContext,
        IStringLocalizer<ErrorModelResource> errorLocalizer, IdentifierHandlerProvider identifierHandlerProvider, IOptions<DocumentDownloadConfig> documentDownloadConfig,
        SocialNameFormatter socialNameFormatter)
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
        this.socialNameFormatter = socialNameFormatter;
    }

    /// <summary>
    /// The caller still has to add marks and write the stream. Pages the marker creates use the
    /// given template, or A4 portrait when the template is null, and the PDF's Author metadata is
    /// set to the configured site name.
    /// </summary>
    public PdfMarker CreateMarker(bool throwIfSignedPdf = false, bool preserveSignatures = true, PdfPageTemplate template = null)
    {
        var marker = new PdfMarker
        {
            ThrowIfSignedPdf = throwIfSignedPdf,
            PreserveSignaturesVisualRepresentation = preserveSignatures,
            NewPagesTemplate = template ?? new PdfPageTemplate
            {
                PageSize = PaperSizes.A4,
                PageOrientation = PageOrientations.Portrait,
            }
        };
        marker.AddMetadata("Author", generalConfig.Value.SiteName);

        return marker;
    }

    /// <summary>
    /// Percentage units make the text container an inset of 1 on each side of the page, and the
    /// text is centered in it at font size 32 with opacity 10, repeated on every page.
    /// </summary>
    private PdfMark createPdfWatermark(string markText)
    {
        var textSign = new PdfMarkText
        {
            Texts = [
                new PdfTextSection
                {
                    Text = markText,
                    FontSize = 32,
                }
            ],
            Opacity = 10,
            Align = PadesHorizontalAlign.Center,
            VerticalAlign = PadesVerticalAlign.Center,
            RelativeContainer = new PadesVisualRectangle
            {
                Top = 1,
                Left = 1,
                Right = 1,
                Bottom = 1
            }
        };

        var mark = new PdfMark
        {
            MeasurementUnits = PadesMeasurementUnits.Percentage,
            Elements = [textSign],
            PageOption = PdfMarkPageOptions.EveryPage
        };

        return mark;
    }

    /// <summary>
    /// The configured text wins whenever it is not null, so an empty configured string is used as
    /// is rather than falling back to the localized "StampText".
    /// </summary>
    public MemoryStream GenerateOriginalFileWatermark(Stream file)
    {
        var marker = createWatermark(generalAppConfig.Value.OriginalFileWatermarkText ?? localizer["StampText"].Value);
        return marker.WriteMarksToStream(file);
    }

    /// <summary>
    /// Same pattern as the original-file watermark, but the text comes from the download
    /// configuration, with a localized fallback per document state.
    /// </summary>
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
    /// Unlike CreateMarker, this marker gets no page template and no Author metadata. The flag
    /// defaults to false, and every caller here uses that default.
    /// </summary>
    private PdfMarker createWatermark(string markText, bool throwIfSignedPdf = false)
    {
        var mark = createPdfWatermark(markText);

        var marker = new PdfMarker
        {
            ThrowIfSignedPdf = throwIfSignedPdf,
        };

        marker.AddMark(mark);


        return marker;
    }


    /// <summary>
    /// Converts with default flags, so VisualRepresentation and Signature marks are skipped and
    /// only initials and stamp marks are written. No pages are treated as appended by a signature.
    /// </summary>
    public async Task<MemoryStream> WriteMarksAsync(MemoryStream file, List<DocumentMarkDto> marks, int numberOfPages)
    {
        var pdfMarks = await ConvertToPdfMarkAsync(marks, numberOfPages);

        return WriteMarks(file, pdfMarks);
    }

    /// <summary>
    /// With an empty list the input stream itself is returned unchanged, so the caller may receive
    /// the same instance it passed in. Otherwise it gets the stream produced by the marker.
    /// </summary>
    public MemoryStream WriteMarks(MemoryStream file, List<PdfMark> pdfMarks)
    {
        var marker = new PdfMarker();

        bool anyPdfMarks = pdfMarks.Any();

        if (anyPdfMarks)
        {
            pdfMarks.ForEach(m => marker.AddMark(m));

            return marker.WriteMarksToStream(file);
        }

        return file;
    }

    public async Task<List<PdfMark>> ConvertToPdfMarkAsync(List<DocumentMarkDto> marks, int numberOfPages,
        bool convertVisualRepresentation = false, VisualRepresentationSettings? visualRepresentationSettings = null, List<SignerDto>? signerDtos = null, int pagesAppendedBySignature = 0)
    {
        visualRepresentationSettings ??= new VisualRepresentationSettings();

        var pdfMarks = new List<PdfMark>();

        // Initials images are fetched once for each distinct folder and storage id before the
        // loop. A failed fetch is logged there, and only the marks of that image are dropped below.
        var imageDictionary = await loadSignatureInitialsImagesAsync(marks);

        foreach (var mark in marks)
        {
            // Each mark has its own try block, so one failing mark is logged with its id and left
            // out. The result keeps input order but can be shorter than the input.
            try
            {
                int? pageNumber;
                switch (mark.Type)
                {
                    case DocumentMarkType.VisualRepresentation:
                    case DocumentMarkType.Signature:
                        // Without the flag these marks are skipped silently: nothing is added and
                        // nothing is logged.
                        if (!convertVisualRepresentation)
                            break;

                        pageNumber = PdfStructureUtils.ResolvePageNumber(mark.PageNumber ?? -1, numberOfPages);
                        pdfMarks.AddRange(await getVisualRepresentationPdfMarksAsync(mark, pageNumber, signerDtos, visualRepresentationSettings));
                        break;
                    case DocumentMarkType.SignatureInitials:
                        // Initials pages resolve against the page count minus the pages a
                        // signature appended. For example, 10 pages with 2 appended resolve as if
                        // the document had 8 pages.
                        pageNumber = mark.PageNumber.ResolvePageNumber(numberOfPages - pagesAppendedBySignature);
                        pdfMarks.Add(await GetSignatureInitialsPdfMarkAsync(mark, pageNumber, imageDictionary));
                        break;
                    case DocumentMarkType.SignatureTitle:
                    case DocumentMarkType.AuthenticationStamp:
                        // Both types become the same fixed stamp image on every page, whatever
                        // page number the mark holds.
                        pdfMarks.Add(await GetAuthenticationStampPdfMarkAsync(mark));
                        break;
                    default:
                        // Thrown inside the try block, so an unknown type is logged like any other
                        // failure instead of reaching the caller.
                        throw new Exception($"Unsupported document mark type {mark.Type}");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error trying to create a pdf mark {MarkId}", mark.Id);
            }
        }

        return pdfMarks;
    }

    /// <summary>
    /// Grouping by folder and storage id means that, for example, five initials marks sharing one
    /// image cause a single blob fetch.
    /// </summary>
    private async Task<Dictionary<(BlobStorageFolders?, string), byte[]>> loadSignatureInitialsImagesAsync(List<DocumentMarkDto> marks)
    {
        var groupedMarks = marks.Where(m => m.Type == DocumentMarkType.SignatureInitials)
            .GroupBy(m => (m.ImageBlobStorageFolder, m.ImageStorageId))
            .ToList();

        var imageDictionary = new Dictionary<(BlobStorageFolders?, string), byte[]>();

        foreach (var group in groupedMarks)
        {
            // For a null folder, the enum's default value is used for the fetch, while the key
            // keeps the null. An image that cannot be fetched here is logged and left to the
            // per-mark handling, which drops only its marks.
            try
            {
                imageDictionary[group.Key] = await blobStorage.GetAsync(group.Key.ImageBlobStorageFolder.GetValueOrDefault(), group.Key.ImageStorageId!);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error trying to load an initials image {ImageStorageId}", group.Key.ImageStorageId);
            }
        }

        return imageDictionary;
    }

    /// <summary>
    /// The image mark is always built first. If the text builder then throws, for example because
    /// no matching signer exists, the list is never returned, so the caller's catch drops the image
    /// as well as the text.
    /// </summary>
    private async Task<List<PdfMark>> getVisualRepresentationPdfMarksAsync(DocumentMarkDto mark, int? pageNumber,
        List<SignerDto>? signerDtos, VisualRepresentationSettings? visualRepresentationSettings)
    {
        var pdfMarks = new List<PdfMark>
        {
            await GetSignatureVisualRepresentationPdfMarkAsync(mark, pageNumber)
        };

        if (!mark.HideSignerInformation)
        {
            var textPdfMark = addVisualRepresentationTexts(mark, pageNumber, signerDtos, visualRepresentationSettings);
            if (textPdfMark is not null)
            {
                pdfMarks.Add(textPdfMark);
            }
        }

        return pdfMarks;
    }

    /// <summary>
    /// Uses the stored image only when both the storage id and the folder are set; otherwise it
    /// uses the customizable "pdf-stamp.png" asset.
    /// </summary>
    public async Task<PdfMark> GetSignatureVisualRepresentationPdfMarkAsync(DocumentMarkDto mark, int? pageNumber)
    {
        byte[]? bytes = null;

        if (!String.IsNullOrEmpty(mark.ImageStorageId) && mark.ImageBlobStorageFolder is not null)
        {
            bytes = await blobStorage.GetAsync(mark.ImageBlobStorageFolder.Value, mark.ImageStorageId);
        }

        var pdfContent = bytes ?? (await customizableAssetLoader.GetRequiredAssetAsync("pdf-stamp.png")).Content;
        var ratioImageRatio = mark.Width / mark.Height;

        (int width, int height) = ImageUtil.GetDimensions(pdfContent);
        var proportion = (double)width / height;


        double actualHeight;
        double actualWidth;

        // The image is fitted inside the mark box without distortion. For a 60 by 20 mark (ratio
        // 3) and a 200 by 100 image (proportion 2), 3 > 2, so the height is bound to 20 and the
        // width becomes 40. Otherwise the width is bound and the height follows.
        if (ratioImageRatio > proportion)
        {
            actualHeight = mark.Height;
            actualWidth = actualHeight * proportion;
        }
        else
        {
            actualWidth = mark.Width;
            actualHeight = actualWidth / proportion;
        }

        return new PdfMark
        {
            MeasurementUnits = PadesMeasurementUnits.Millimeter,
            Container = new PadesVisualRectangle
            {
                Left = mark.TopLeftX,
                Top = mark.TopLeftY,
                Height = mark.Height,
                Width = mark.Width
            },
            Elements =
            [
                new PdfMarkImage
                {
                    // Anchored at the bottom-right corner of the mark's container at its fitted
                    // size, so any leftover space sits at the left or the top.
                    ImageContent = pdfContent,
                    RelativeContainer = new PadesVisualRectangle()
                    {
                        Bottom = 0,
                        Right = 0,
                        Width = actualWidth,
                        Height = actualHeight,
                    }
                }
            ],
            PageOption = pageNumber is null ? PdfMarkPageOptions.EveryPage : PdfMarkPageOptions.GivenPage,
            PageOptionNumber = pageNumber ?? 0,
        };
    }

    /// <summary>
    /// No outer container is set; the mark's position and size go straight into the image's
    /// relative container, and the stamp repeats on every page.
    /// </summary>
    public async Task<PdfMark> GetAuthenticationStampPdfMarkAsync(DocumentMarkDto mark)
    {
        var pdfContent = (await customizableAssetLoader.GetRequiredAssetAsync("authentication-stamp.png")).Content;
        return new PdfMark
        {
            MeasurementUnits = PadesMeasurementUnits.Millimeter,
            Elements =
            [
                new PdfMarkImage
                {
                    ImageContent = pdfContent,
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Left = mark.TopLeftX,
                        Top = mark.TopLeftY,
                        Height = mark.Height,
                        Width = mark.Width
                    }
                }
            ],
            PageOption = PdfMarkPageOptions.EveryPage
        };
    }

    public async Task<PdfMark> GetSignatureInitialsPdfMarkAsync(DocumentMarkDto mark, int? pageNumber, Dictionary<(BlobStorageFolders?, string), byte[]> imageDictionary)
    {
        byte[] pdfContent;
        // On a miss, such as a prefetch that failed and was logged, the image is fetched again. If
        // that fetch also fails, the exception reaches the per-mark catch and only this mark is
        // dropped. A null folder throws at Value before any lookup.
        if (!imageDictionary.TryGetValue((mark.ImageBlobStorageFolder!.Value, mark.ImageStorageId!), out var cachedImage))
        {
            pdfContent = await blobStorage.GetAsync(mark.ImageBlobStorageFolder!.Value, mark.ImageStorageId!);
        }
        else
        {
            pdfContent = cachedImage;
        }
        return new PdfMark
        {
            MeasurementUnits = PadesMeasurementUnits.Millimeter,
            Elements =
            [
                 new PdfMarkImage
                     {
                         ImageContent = pdfContent,
                         RelativeContainer = new PadesVisualRectangle
                         {
                             Left = mark.TopLeftX,
                             Top = mark.TopLeftY,
                             Height = mark.Height,
                             Width = mark.Width
                         }
                     }
            ],
            PageOptionNumber = pageNumber ?? 0,
            PageOption = pageNumber is null ? PdfMarkPageOptions.EveryPage : PdfMarkPageOptions.GivenPage
        };
    }

    /// <summary>
    /// Returns null when the mark has no flow action, and the image then stands alone. An empty or
    /// null signer list, or no signer matching the flow action and sign rule user, throws an
    /// ApiException with InsufficientPermissions.
    /// </summary>
    private PdfMark? addVisualRepresentationTexts(DocumentMarkDto mark, int? pageNumber, List<SignerDto>? signerDtos,
        VisualRepresentationSettings? visualRepresentationSettings)
    {
        if (mark.FlowActionId is null)
            return null;

        var signerDto = signerDtos != null && signerDtos.Count > 0
            ? signerDtos.Where(s => s.FlowActionId == mark.FlowActionId.Value)
            : null;

        if (mark.SignRuleUserId is not null)
        {
            signerDto = signerDto?.Where(s => s.SignRuleUserId == mark.SignRuleUserId);
        }

        var actionDto = signerDto?.FirstOrDefault() ?? throw new ApiException(ErrorCodes.InsufficientPermissions, errorLocalizer[ErrorCodes.InsufficientPermissions.ToString()]);

        var markLocation = new PadesVisualRectangle
        {
            Width = mark.Width,
            Height = mark.Height,
            Left = mark.TopLeftX,
            Top = mark.TopLeftY,
        };

        // The top and bottom margin is a percentage of the mark height, taken from
        // TextVerticalMarginMultiplier; the left and right margin is a percentage of the width,
        // taken from TextHorizontalMarginMultiplier. For example, a multiplier of 5 and a height
        // of 40 give a margin of 2 mm.
        var textHorizontalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * mark.Height / 100;
        var textVerticalMargin = visualRepresentationConfig.Value.TextHorizontalMarginMultiplier * mark.Width / 100;

        var textLocation = new PadesVisualRectangle
        {
            Left = textVerticalMargin,
            Right = textVerticalMargin,
            Top = mark.AlignTextOnTop ? textHorizontalMargin : mark.Height / 2,
            Bottom = textHorizontalMargin
        };

        var userInfoStr = getUserInfoStr(actionDto, visualRepresentationSettings!);


        return new PdfMark
        {
            MeasurementUnits = PadesMeasurementUnits.Millimeter,
            PageOption = PdfMarkPageOptions.GivenPage,
            PageOptionNumber = pageNumber!.Value,
            Container = markLocation,
            Elements = new List<PdfMarkElement>
            {
                new PdfMarkText
                {
                    Texts = new List<PdfTextSection>
                    {
                        new()
                        {
                           Style = PdfTextStyle.None,
                           Text = userInfoStr,
                           FontSize = mark.FontSize ?? 07,
                        }
                    },
                    RelativeContainer = textLocation,
                    VerticalAlign = PadesVerticalAlign.Top,
                    LineSpacing = 1,
                }
            }
        };
    }



    /// <summary>
    /// Lines appear in a fixed order: heading, name, identifier, issuer, company, title, date. Each
    /// line after the heading depends on a setting or on data being present. The identifier handler
    /// chosen by the signer's identifier type supplies the labels and formatting.
    /// </summary>
    private string getUserInfoStr(SignerDto signerDto, VisualRepresentationSettings visualRepresentationSettings)
    {
        var userInfoStr = new StringBuilder();

        var cert = identifierHandlerProvider.GetHandlerOfType(signerDto.IdentifierType);

        // A signer counts as a company signer only when company information is enabled and both
        // the company name and the company identifier are non-empty.
        var isCompanySigner = visualRepresentationSettings.ShowCompanyInformation
                 && !string.IsNullOrEmpty(signerDto.CompanyName)
                 && !string.IsNullOrEmpty(signerDto.CompanyIdentifier);
        // Name and identifier are omitted only for company signers when the setting asks for it;
        // other signers always get them.
        var omitSignerInformation = visualRepresentationSettings.OmitCompanyOwnerInformation & isCompanySigner;

        // The heading uses the electronic or the digital resource key, followed by a colon.
        userInfoStr.AppendLine($"{signatureServiceLocalizer[signerDto.IsElectronic ? ElectronicallySignedResource : DigitallySignedResource]}:");

        if (!omitSignerInformation)
        {
            if (!String.IsNullOrEmpty(signerDto.SubjectName))
                userInfoStr.AppendLine(socialNameFormatter.GetDisplayName(signerDto));

            // Check if we should show the signer identifier
            if (visualRepresentationSettings.ShowSignerIdentifier
                    // Can't show it if the identifier type is null and the identifier is empty
                    && (signerDto.IdentifierType is not null || !String.IsNullOrEmpty(signerDto.Identifier)))
                userInfoStr.AppendLine($"{cert.Name}: {cert.Format(signerDto.Identifier, true)}");
        }

        if (visualRepresentationSettings.ShowIssuer && !String.IsNullOrEmpty(signerDto.IssuerName))
            userInfoStr.AppendLine($"{signatureServiceLocalizer["certificateIssuedBy"]} {signerDto.IssuerName}");

        if (isCompanySigner)
        {
            // With owner information omitted, the company line shows just the company name,
            // without the "in behalf of" prefix.
            var inBehalfOff = visualRepresentationSettings.OmitCompanyOwnerInformation
                    ? String.Empty
                    : $"{signatureServiceLocalizer["certificateInBehalfOf"]} ";
            userInfoStr.AppendLine($"{inBehalfOff}{signerDto.CompanyName}");
            userInfoStr.AppendLine($"{cert.CompanyIdentifierName}: {cert.FormatCompanyIdentifier(signerDto.CompanyIdentifier!)}");
        }

        if (!String.IsNullOrEmpty(signerDto.Title))
            userInfoStr.AppendLine(signerDto.Title);

        if (visualRepresentationSettings.ShowSigningDate)
        {
            // The date line needs both the setting and a recorded signing time; it is formatted by
            // the identifier handler.
            if (signerDto.SigningTime.HasValue)
            {
                var signingTimeStr = cert.FormatDate(signerDto.SigningTime.Value, null, true);
                userInfoStr.AppendLine($"{localizer["date"]}: {signingTimeStr}");
            }
        }

        return userInfoStr.ToString();
    }


    /// <summary>
    /// Signers and approvers map to a user by UserId and give null when none matches. Sign rules
    /// look up the SignRuleUser by the mark's SignRuleUserId and include its User. Any other flow
    /// action type throws InvalidRequest.
    /// </summary>
    private async Task<User> getFlowActionUserAsync(FlowAction flowAction, DocumentMarkDto mark)
    {
        switch (flowAction)
        {
            case Entities.Signer signer:
                return await dbContext.Users.FirstOrDefaultAsync(u => u.Id == signer.UserId);
            case Entities.Approver approver:
                return await dbContext.Users.FirstOrDefaultAsync(u => u.Id == approver.UserId);
            case Entities.SignRule signRule:
                var signRuleUser = await dbContext.SignRuleUsers.Include(sru => sru.User).
                                        FirstOrDefaultAsync(sru => sru.Id == mark.SignRuleUserId!.Value);
                return signRuleUser.User;
            default:
                throw new ApiException(ErrorCodes.InvalidRequest, errorLocalizer[ErrorCodes.InvalidRequest.ToString()]);
        }
    }

    /// <summary>
    /// Unsigned gives the warning icon, and signed with validation results that are not valid gives
    /// the not-ok icon. Everything else gives the ok icon, including a signer with no validation
    /// results. The dark flag picks the dark variant of each.
    /// </summary>
    public string GetImageIcon(SignerDto signer, bool isDarkVersion = false)
    {
        if (!signer.Signed)
        {
            return isDarkVersion ? "Images.warning-icon-dark.png" : "Images.warning-icon.png";
        }
        else if (signer.ValidationResults is not null && !signer.ValidationResults.IsValid)
        {
            return isDarkVersion ? "Images.not-ok-icon-dark.png" : "Images.not-ok-icon.png";
        }

        return isDarkVersion ? "Images.ok-icon-dark.png" : "Images.ok-icon.png";
    }

    /// <summary>
    /// Only Approved and Rejected have their own icons; every other status shows the warning icon,
    /// and there is no dark variant.
    /// </summary>
    public string GetImageIcon(ApproverDto approver)
    {
        if (approver.Status == ActionStatus.Approved)
        {
            return "Images.ok-icon.png";
        }

        if (approver.Status == ActionStatus.Rejected)
        {
            return "Images.not-ok-icon.png";
        }

        return "Images.warning-icon.png";
    }

    /// <summary>
    /// Resource keys looked up in the SignatureService localizer to build the heading line of the
    /// signer text.
    /// </summary>
    private const string DigitallySignedResource = "digitally-signed-by";
    private const string ElectronicallySignedResource = "electronically-signed-by";
}
