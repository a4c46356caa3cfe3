using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.HealthDocuments;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.WorkingFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Microsoft.Extensions.Options;
using QRCoder;

namespace Melsano.Signer.Site.Business;

public class DocumentMarkService
{
    private readonly DocumentMarkRepository documentMarkRepository;
    private readonly PkiMarkHelper pkiMarkHelper;
    private readonly IOptions<HealthDocumentConfig> healthDocumentConfig;
    private readonly ILogger<DocumentMarkService> logger;
    private readonly BlobStorage blobStorage;
    private readonly AppDbContext dbContext;
    private readonly SettingService settingService;
    private readonly FlowActionService flowActionService;
    private readonly ExceptionBuilder exception;
    private readonly JsonService jsonService;
    private readonly IOptions<ValidationStampConfig> validationStampConfig;
    private readonly ModelConverter mc;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<Melsano.Spa.Engine.Configuration.GeneralConfig> generalConfig;

    public DocumentMarkService(DocumentMarkRepository documentMarkRepository, PkiMarkHelper pkiMarkHelper, IOptions<HealthDocumentConfig> healthDocumentConfig, ILogger<DocumentMarkService> logger,
        BlobStorage blobStorage, AppDbContext dbContext, SettingService settingService, FlowActionService flowActionService, ExceptionBuilder exception,
        JsonService jsonService, IOptions<ValidationStampConfig> validationStampConfig, ModelConverter mc,
        IOptions<AppGeneralConfig> appGeneralConfig, IOptions<Melsano.Spa.Engine.Configuration.GeneralConfig> generalConfig)
    {
        this.appGeneralConfig = appGeneralConfig;
        this.generalConfig = generalConfig;
        this.mc = mc;
        this.jsonService = jsonService;
        this.validationStampConfig = validationStampConfig;
        this.blobStorage = blobStorage;
        this.dbContext = dbContext;
        this.settingService = settingService;
        this.flowActionService = flowActionService;
        this.exception = exception;
        this.documentMarkRepository = documentMarkRepository;
        this.pkiMarkHelper = pkiMarkHelper;
        this.healthDocumentConfig = healthDocumentConfig;
        this.logger = logger;
    }

    /// <summary>
    /// Stamps the marks on the document's PDF (initials, authentication stamps; visual representations are the
    /// signature's). With no mark to stamp the same stream comes back.
    /// </summary>
    public async Task<MemoryStream> StampMarksAsync(MemoryStream file, List<DocumentMarkDto> marks, Guid documentId)
    {
        if (!marks.Any())
            return file;

        logger.LogInformation("Stamping {MarkCount} marks on document {DocumentId}", marks.Count, documentId);
        return await pkiMarkHelper.WriteMarksAsync(file, marks, GetPdfNumberOfPages(file));
    }

    /// <summary>
    /// Every mark of the document.
    /// </summary>
    public async Task<List<DocumentMarkModel>> GetDocumentMarksAsync(Guid documentId)
        => (await documentMarkRepository.SelectDocumentMarksAsync(documentId)).ConvertAll(mc.ToModel);

    /// <summary>
    /// The marks of the flow action a participant's ticket names (a rule's member: the rule's marks not placed for
    /// another member).
    /// </summary>
    public List<DocumentMarkModel> GetMarksForActionTicket(Document document, Classes.Dto.FlowActionDto.FlowActionTicketDto actionTicket, User user)
        => (document.DocumentMarks ?? new List<DocumentMark>())
            .Where(m => m.FlowActionId == actionTicket.FlowActionId && (m.SignRuleUserId == null || actionTicket.RuleUserId == null || m.SignRuleUserId == actionTicket.RuleUserId))
            .Select(mc.ToModel)
            .ToList();

    /// <summary>
    /// A mark's image (initials, signature image) and its MIME type.
    /// </summary>
    public async Task<(Stream stream, string mimeType)> GetImageAsync(Guid markId)
    {
        var mark = await documentMarkRepository.SelectByIdAsync(markId);
        if (mark.ImageBlobStorageFolder == null || string.IsNullOrEmpty(mark.ImageStorageId))
            throw exception.Api(ErrorCodes.documentMarkNotFound, new { documentMarkId = markId });

        return (await blobStorage.OpenReadAsync(mark.ImageBlobStorageFolder.Value, mark.ImageStorageId), mark.ImageMimeType);
    }

    /// <summary>
    /// The organization's own validation stamp, where the site lets organizations customize it and this one did; else
    /// null (the site's stamp settings apply).
    /// </summary>
    public async Task<ValidationStampDto> GetValidationStampConfigAsync(Guid? subscriptionId)
    {
        if (subscriptionId == null || !validationStampConfig.Value.AllowCustomization)
            return null;

        var storageId = await settingService.GetValueAsync(Constants.Settings.ValidationStampSettingsJsonStorageId, null, subscriptionId);
        if (string.IsNullOrEmpty(storageId))
            return null;

        var settings = await jsonService.GetValidationStampSettingsAsync(storageId);
        if (settings == null)
            return null;

        // The logo is kept under the settings' storage id.
        var logo = settings.ShowLogo ? await blobStorage.GetIfExistsAsync(BlobStorageFolders.ValidationStampLogo, storageId) : null;
        return new ValidationStampDto { Settings = settings, Logo = logo, LogoMimeType = logo == null ? null : settings.LogoMimeType };
    }

    /// <summary>
    /// The validation stamp on every page of an uploaded PDF: the document's code and the page it is validated on,
    /// along the right and/or bottom edge (the organization's stamp settings, else the site's), the organization's
    /// logo where it shows one, and the site's custom mark (where it names a tag, only on documents carrying it).
    /// </summary>
    /// <returns>Whether the output holds the stamped file</returns>
    public Task<bool> AddValidationStampAsync(Stream input, Stream output, string docKey, List<DocumentTagData> tags, NotaryTypes? notaryType, ValidationStampDto validationStamp)
    {
        using var buffer = new MemoryStream();
        input.CopyTo(buffer);
        buffer.Position = 0;
        var stamped = pkiMarkHelper.WriteMarks(buffer, validationStampMarks(docKey, tags, validationStamp));
        stamped.Position = 0;
        stamped.CopyTo(output);
        return Task.FromResult(true);
    }

    public Task<MemoryStream> AddValidationStampAsync(MemoryStream fileStream, string docKey, List<DocumentTagData> tags, NotaryTypes? notaryType, ValidationStampDto validationStamp)
    {
        fileStream.Position = 0;
        var stamped = pkiMarkHelper.WriteMarks(fileStream, validationStampMarks(docKey, tags, validationStamp));
        stamped.Position = 0;
        return Task.FromResult(stamped);
    }

    private List<PdfMark> validationStampMarks(string docKey, List<DocumentTagData> tags, ValidationStampDto validationStamp)
    {
        var config = validationStampConfig.Value;
        var custom = validationStamp?.Settings;
        var (showOnRight, showOnBottom) = custom != null ? (custom.ShowOnRight, custom.ShowOnBottom) : (config.ShowOnRight, config.ShowOnBottom);
        var (height, leading, trailing, margin) = custom != null
            ? (custom.HeightCentimeters, custom.LeadingCentimeters, custom.TrailingCentimeters, custom.MarginToPageCentimeters)
            : (config.HeightCentimeters, config.LeadingCentimeters, config.TrailingCentimeters, config.MarginToPageCentimeters);
        var text = $"Document code {docKey}: validate its signatures at {appGeneralConfig.Value.GetDocumentValidationUri(new Uri(generalConfig.Value.SiteUrl))}";

        var marks = new List<PdfMark>();
        PdfMark strip(PadesVisualRectangle container, PdfMarkRotation rotation, string stripText)
        {
            var element = new PdfMarkText { RelativeContainer = new PadesVisualRectangle { Left = 0, Right = 0, Top = 0, Bottom = 0 }, Rotation = rotation };
            element.AddSection(new PdfTextSection { Text = stripText });
            return new PdfMark { PageOption = PdfMarkPageOptions.AllPages, MeasurementUnits = PadesMeasurementUnits.Centimeters, Container = container, Elements = { element } };
        }
        if (showOnRight)
            marks.Add(strip(new PadesVisualRectangle { Right = margin, Top = leading, Bottom = trailing, Width = height }, PdfMarkRotation.D90, text));
        if (showOnBottom)
            marks.Add(strip(new PadesVisualRectangle { Bottom = margin, Left = leading, Right = trailing, Height = height }, PdfMarkRotation.D0, text));

        if (validationStamp?.Logo != null)
        {
            var logo = new PdfMark { PageOption = PdfMarkPageOptions.AllPages, MeasurementUnits = PadesMeasurementUnits.Centimeters,
                Container = new PadesVisualRectangle { Right = custom.LogoMarginRightCentimeters, Bottom = custom.LogoMarginBottomCentimeters, Width = custom.LogoWidthCentimeters, Height = custom.LogoHeightCentimeters } };
            logo.Elements.Add(new PdfMarkImage { ImageContent = validationStamp.Logo, RelativeContainer = new PadesVisualRectangle { Left = 0, Right = 0, Top = 0, Bottom = 0 } });
            marks.Add(logo);
        }

        var customMark = config.CustomMark;
        if (!string.IsNullOrEmpty(customMark?.Text)
            && (string.IsNullOrEmpty(customMark.TagNameForConditionalDisplay) || (tags ?? new()).Any(t => t.Label == customMark.TagNameForConditionalDisplay && !string.IsNullOrEmpty(t.Value))))
        {
            var vertical = customMark.Position == MarkPositions.Left || customMark.Position == MarkPositions.Right;
            marks.Add(strip(customMark.GetRectangle(), vertical ? PdfMarkRotation.D90 : PdfMarkRotation.D0, customMark.Text));
        }
        return marks;
    }

    /// <summary>
    /// Stamps every mark, the signatures' visual representations too (drawn for the document's signers, under the
    /// organization's visual representation settings).
    /// </summary>
    public async Task<MemoryStream> StampAllMarksAsync(MemoryStream file, List<DocumentMarkDto> marks, Guid documentId, List<FlowAction> flowActions, Guid subscriptionId)
    {
        if (!marks.Any())
            return file;

        var visualRepresentationSettings = await settingService.GetVisualRepresentationSettingsAsync(subscriptionId);
        var signers = await flowActionService.ConvertSignersAsync(flowActions);
        var pdfMarks = await pkiMarkHelper.ConvertToPdfMarkAsync(marks, GetPdfNumberOfPages(file), convertVisualRepresentation: true, visualRepresentationSettings, signers);

        logger.LogInformation("Stamping {MarkCount} marks (visual representations included) on document {DocumentId}", pdfMarks.Count, documentId);
        return pkiMarkHelper.WriteMarks(file, pdfMarks);
    }

    /// <summary>
    /// The action's pre-positioned marks, completed for its signature: initials take the image the signer uploaded now
    /// (else their saved initials image) and every mark becomes ready to be stamped.
    /// </summary>
    public async Task FillPrePositionedMarksInfoAsync(List<DocumentMarkDto> marks, User user, ImageUploadModel initialsImage)
    {
        var initialsMarks = marks.FindAll(m => m.Type == DocumentMarkType.SignatureInitials);
        if (initialsMarks.Any())
        {
            var (folder, storageId, mimeType) = await getInitialsImageAsync(user, initialsImage);
            // Without an initials image the marks keep none, and stamping skips them.
            initialsMarks.ForEach(m =>
            {
                m.ImageBlobStorageFolder = folder;
                m.ImageStorageId = storageId;
                m.ImageMimeType = mimeType;
            });
        }
        marks.ForEach(m => m.IsReadyToBeStamped = true);
    }

    /// <summary>
    /// The marks the signer placed now (signature, initials and authentication stamp positions) for the flow action
    /// (a rule's member: their rule user), ready to be stamped. A position where a pre-positioned mark of the same type
    /// already is adds nothing.
    /// </summary>
    public async Task<List<DocumentMarkDto>> CreateActionMarksAsync(FlowAction flowAction, User user, Guid? signRuleUserId, List<DocumentMarkDto> actionPrePositionedMarks,
        List<DocumentMarkPositionModel> signaturePositions, List<DocumentMarkPositionModel> signatureInitialsPositions, DocumentMarkPositionModel authenticationStampPosition, ImageUploadModel initialsImage)
    {
        bool isPrePositioned(DocumentMarkType type, DocumentMarkPositionModel p) => actionPrePositionedMarks.Any(m => m.Type == type && m.PageNumber == p.PageNumber && m.TopLeftX == p.TopLeftX && m.TopLeftY == p.TopLeftY);

        var newMarks = new List<DocumentMarkDto>();
        foreach (var position in (signaturePositions ?? new()).Where(p => !isPrePositioned(DocumentMarkType.Signature, p)))
            newMarks.Add(new DocumentMarkDto(DocumentMarkType.Signature, position, flowAction?.Id, isReadyToBeStamped: true, signRuleUserId: signRuleUserId));

        var initialsPositions = (signatureInitialsPositions ?? new()).Where(p => !isPrePositioned(DocumentMarkType.SignatureInitials, p)).ToList();
        if (initialsPositions.Any())
        {
            var (folder, storageId, mimeType) = await getInitialsImageAsync(user, initialsImage);
            foreach (var position in initialsPositions)
                newMarks.Add(new DocumentMarkDto(DocumentMarkType.SignatureInitials, position, flowAction?.Id, isReadyToBeStamped: true, imageFolder: folder, imageStorageId: storageId, imageMimeType: mimeType, signRuleUserId: signRuleUserId));
        }

        if (authenticationStampPosition != null && !isPrePositioned(DocumentMarkType.AuthenticationStamp, authenticationStampPosition))
            newMarks.Add(new DocumentMarkDto(DocumentMarkType.AuthenticationStamp, authenticationStampPosition, flowAction?.Id, isReadyToBeStamped: true, signRuleUserId: signRuleUserId));

        return newMarks;
    }

    /// <summary>
    /// Where the signer's initials image is: one uploaded now is copied out of the uploads (kept under a new storage id,
    /// as the marks will name it); else the user's saved initials image; else none.
    /// </summary>
    private async Task<(BlobStorageFolders? folder, string storageId, string mimeType)> getInitialsImageAsync(User user, ImageUploadModel initialsImage)
    {
        if (initialsImage != null)
        {
            var storageId = Guid.NewGuid().ToString();
            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, initialsImage.Id, BlobStorageFolders.SignatureInitialsImages, storageId);
            return (BlobStorageFolders.SignatureInitialsImages, storageId, initialsImage.ContentType);
        }

        var saved = user.SignatureInitialsImage ?? (user.SignatureInitialsImageId == null ? null
            : await dbContext.SignatureInitialsImages.FirstOrDefaultAsync(i => i.Id == user.SignatureInitialsImageId));
        return saved == null ? (null, null, null) : (BlobStorageFolders.SignatureInitialsImages, saved.ImageStorageId, saved.MimeType);
    }

    /// <summary>
    /// An upload's bytes (written from its caller, the fast signatures' upload processing): a PDF rewritten as
    /// NormalizePdf rewrites it, any other file as it was uploaded.
    /// </summary>
    public async Task<MemoryStream> GetNormalizedOrOriginalBytesAsync(FileUploadModel upload, bool isPdf)
    {
        await using var input = await blobStorage.OpenWorkingFileAsync(BlobStorageFolders.Uploads, upload.Id);
        var output = new MemoryStream();
        if (isPdf)
            NormalizePdf(input, output, upload.Name);
        else
        {
            await using var read = input.OpenRead();
            await read.CopyToAsync(output);
        }
        output.Position = 0;
        return output;
    }

    /// <summary>
    /// Rewrites the uploaded PDF through the PDF library, which rebuilds its structure (cross-reference table,
    /// objects); a file it cannot read is refused as an invalid PDF.
    /// </summary>
    public void NormalizePdf(WorkingFile input, Stream output, string fileName)
    {
        try
        {
            using var inputStream = input.OpenRead();
            var reader = new PdfReader(inputStream);
            var stamper = new PdfStamper(reader, output);
            stamper.Writer.CloseStream = false;
            stamper.Close();
            reader.Close();
        }
        catch (Exception ex) when (ex is iTextSharp.text.exceptions.InvalidPdfException || ex is IOException)
        {
            logger.LogWarning(ex, "Could not normalize the PDF {FileName}", fileName);
            throw exception.Api(ErrorCodes.InvalidPdf);
        }
    }

    /// <summary>
    /// The document's additional information written into its PDF: its form fields filled from Fields (by field
    /// name), its document information extended with Metadata and with the health document data (as JSON under
    /// HealthDocumentDataKey, read back by ReadHealthDocumentData).
    /// </summary>
    public void FillFieldsAndMetadata(Stream input, Stream output, DocumentTypes? documentType, DocumentAdditionalInfoData additionalInfo)
    {
        using (input)
        {
            var reader = new PdfReader(input);
            var stamper = new PdfStamper(reader, output);
            stamper.Writer.CloseStream = false;
            foreach (var field in additionalInfo.Fields ?? new Dictionary<string, string>())
                stamper.AcroFields.SetField(field.Key, field.Value);
            if (additionalInfo.Metadata?.Count > 0 || additionalInfo.HealthData != null)
            {
                var info = reader.Info;
                foreach (var entry in additionalInfo.Metadata ?? new Dictionary<string, string>())
                    info[entry.Key] = entry.Value;
                if (additionalInfo.HealthData != null)
                    info[HealthDocumentDataKey] = Newtonsoft.Json.JsonConvert.SerializeObject(additionalInfo.HealthData);
                stamper.MoreInfo = info;
            }
            stamper.Close();
            reader.Close();
        }
    }

    /// <summary>
    /// The health document note, on every page's bottom strip (sizes of HealthDocumentConfig): the document's code
    /// as a QR code and, beside it, the code with the certificate holder's name. The marks to be stamped keep their places.
    /// </summary>
    public MemoryStream AddHealthDocumentNote(MemoryStream file, string documentKey, Melsano.Pki.PKCertificate certificate, List<DocumentMarkDto> marksToBeStamped)
    {
        var config = healthDocumentConfig.Value;
        byte[] qrCode;
        using (var qrCodeGenerator = new QRCodeGenerator())
        using (var qrCodeData = qrCodeGenerator.CreateQrCode(documentKey, QRCodeGenerator.ECCLevel.M))
        using (var qrCodeGen = new PngByteQRCode(qrCodeData))
        {
            qrCode = qrCodeGen.GetGraphic(10);
        }

        var note = new PdfMark { PageOption = PdfMarkPageOptions.AllPages, MeasurementUnits = PadesMeasurementUnits.Centimeters };
        note.Elements.Add(new PdfMarkImage
        {
            ImageContent = qrCode,
            RelativeContainer = new PadesVisualRectangle { Left = config.QrCodeLeadingCentimeters, Bottom = config.MarginBottomCentimeters, Width = config.QrCodeWidthCentimeters, Height = config.QrCodeHeightCentimeters }
        });
        var text = new PdfMarkText
        {
            RelativeContainer = new PadesVisualRectangle { Left = config.MessageLeadingCentimeters, Right = config.MessageTrailingCentimeters, Bottom = config.MarginBottomCentimeters + config.MessageVerticalOffsetCentimeters, Height = config.MessageHeightCentimeters }
        };
        text.AddSection(new PdfTextSection { Text = documentKey + (certificate == null ? "" : " - " + certificate.SubjectDisplayName), FontSize = config.FontSize });
        note.Elements.Add(text);
        note.Container = new PadesVisualRectangle { Left = 0, Right = 0, Bottom = 0, Height = config.HeightReductionCentimeters + config.MarginBottomCentimeters };

        return pkiMarkHelper.WriteMarks(file, new List<PdfMark> { note });
    }

    /// <summary>
    /// The document information entry that holds a health document's data (professional and items).
    /// </summary>
    public const string HealthDocumentDataKey = "HealthDocumentData";

    /// <summary>
    /// The health document data FillFieldsAndMetadata wrote into the PDF's document information (signatures
    /// appended later keep it); a PDF without it is refused as no health document.
    /// </summary>
    public HealthDocumentData ReadHealthDocumentData(Stream file)
    {
        string json = null;
        using (var reader = new PdfReader(new IndisposableStream<Stream>(file.SeekBegin()), forceRead: false))
        {
            reader.Info.TryGetValue(HealthDocumentDataKey, out json);
        }
        file.SeekBegin();
        if (string.IsNullOrEmpty(json))
            throw exception.Api(ErrorCodes.InvalidPDFFile, new { HealthDocumentDataKey });
        return Newtonsoft.Json.JsonConvert.DeserializeObject<HealthDocumentData>(json);
    }

    /// <summary>
    /// The PDF's page count; the stream is left open and rewound for its next reader.
    /// </summary>
    public int GetPdfNumberOfPages(Stream file)
    {
        int pages;
        using (var reader = new PdfReader(new IndisposableStream<Stream>(file.SeekBegin()), forceRead: false))
        {
            pages = reader.NumberOfPages;
        }
        file.SeekBegin();
        return pages;
    }

    /// <summary>
    /// The areas of the document's pre-positioned marks, where its participants' signatures go.
    /// </summary>
    public async Task<List<ReservedMarkArea>> GetReservedMarkAreasAsync(Guid documentId)
    {
        var marks = await documentMarkRepository.SelectByDocumentIdAsync(documentId, isPrePositioned: true);
        return marks.ConvertAll(m => new ReservedMarkArea(m.PageNumber, m.TopLeftX, m.TopLeftY, m.Width, m.Height));
    }
}
