/*
 * Reads and updates one subscription's settings in separate groups: general, date/time, PDF
 * marking, bio, bio session page and geolocation, webhook, acceptable file name patterns, file
 * validation API, and themes. Most Get methods return a state model that pairs a Default, taken
 * from injected configuration or an empty model, with the subscription's Current stored values.
 * Most Update methods resolve the subscription through GetSubscriptionAsync. Every Update method
 * validates where needed, assigns entity fields, adds an event and then calls SaveChangesAsync. A
 * null request usually resets the group to null. Uploaded files are moved or copied in blob
 * storage from the uploads folder to the subscription assets folder.
 */
using Melsano.Commons.BlobStorage;
using System.Text.RegularExpressions;
using Melsano.Pki.Exceptions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using TimeZoneConverter;
using WebhookSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.WebhookSettingsModel;
using FileValidationSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.FileValidationSettingsModel;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Holds no mutable state of its own beyond the injected services. Updates change the entity
/// returned by the repository and then call SaveChangesAsync with no arguments, so persistence
/// depends on the repository seeing those in-memory changes.
/// </summary>
public class SubscriptionSettingsService
{
    private readonly IOptions<PdfConfig> _pdfConfig;
    private readonly IOptions<BioConfig> _bioConfig;
    private readonly IOptions<AppGeneralConfig> _appConfig;
    private readonly IOptions<ThemesConfig> _themesConfig;
    private readonly IPdfMarkingService _pdfMarkingService;
    private readonly TempFileProvider _tempFileProvider;
    private readonly ModelConverter _modelConverter;
    private readonly FileReturner _fileReturner;
    private readonly EntitiesRepository _entitiesRepository;
    /// <summary>
    /// Supplies the subscription id that GetSubscriptionAsync resolves, so the Update methods that
    /// call it act on the request's subscription and not on an argument.
    /// </summary>
    private readonly RequestContext _requestContext;
    /// <summary>
    /// Used with two folders: Uploads, for newly uploaded files, and SubscriptionAssets, for files
    /// that belong to a subscription.
    /// </summary>
    private readonly BlobStorage _blobStorage;
    private readonly BioService _bioService;
    /// <summary>
    /// Only used to obtain the default date/time settings shown in GetDateTimeSettings.
    /// </summary>
    private readonly DateTimeService _clockDateTimeService;
    private readonly BioIdentificationService _identificationService;
    private readonly EventService _eventService;

    /// <summary>
    /// The mc parameter is stored as _modelConverter and dateTimeService as _clockDateTimeService.
    /// Every other argument is stored unchanged.
    /// </summary>
    public SubscriptionSettingsService(
        IOptions<PdfConfig> pdfConfig,
        IOptions<BioConfig> bioConfig,
        IOptions<AppGeneralConfig> appConfig,
        IOptions<ThemesConfig> themesConfig,
        IPdfMarkingService pdfMarkingService,
        TempFileProvider tempFileProvider,
        ModelConverter mc,
        FileReturner fileReturner, 
        EntitiesRepository entitiesRepository, 
        RequestContext requestContext,
        BlobStorage blobStorage,
        BioService bioService,
        DateTimeService dateTimeService,
        BioIdentificationService bioIdentificationService,
        EventService eventService
    )
    {
        _pdfConfig = pdfConfig;
        _bioConfig = bioConfig;
        _appConfig = appConfig;
        _themesConfig = themesConfig;
        _pdfMarkingService = pdfMarkingService;
        _tempFileProvider = tempFileProvider;
        _modelConverter = mc;
        _fileReturner = fileReturner;
        _entitiesRepository = entitiesRepository;
        _requestContext = requestContext;
        _blobStorage = blobStorage;
        _bioService = bioService;
        _clockDateTimeService = dateTimeService;
        _identificationService = bioIdentificationService;
        _eventService = eventService;
    }

    #region Subscription resolution

    public async Task<Subscription> GetSubscriptionAsync()
    {
        // Must run before RequestSubscription is read, because the null-forgiving operator on the
        // next line relies on this check having passed.
        _requestContext.EnsureNormalSubscriptionSpecified();
        return await _entitiesRepository.GetRequiredSubscriptionAsync(_requestContext.RequestSubscription!.Value.NormalSubscriptionId);
    }

    #endregion

    #region General settings

    /// <summary>
    /// Looks up the security context twice when the subscription has one: once for the configured
    /// default and once for the subscription's own id. When DefaultSecurityContextId is null, the
    /// converter receives null instead of a context.
    /// </summary>
    public async Task<SettingsStateModel<GeneralSettingsModel>> GetGeneralSettingsAsync(Subscription subscription)
    {
        return new SettingsStateModel<GeneralSettingsModel>
        {
            Default = new GeneralSettingsModel
            {
                DefaultSecurityContext = _modelConverter.ToSummary(await _entitiesRepository.GetSecurityContextAsync(_appConfig.Value.DefaultSecurityContext)),
                IgnoreRevocationStatusUnknownByDefault = _appConfig.Value.IgnoreRevocationStatusUnknownByDefault,
                MinDaysToExtendArchivalSignature = _appConfig.Value.DefaultMinDaysToExtendArchivalSignature
            },
            Current = _modelConverter.ToGeneralSettingsModel(subscription, subscription.DefaultSecurityContextId.HasValue
                ? await _entitiesRepository.GetSecurityContextAsync(subscription.DefaultSecurityContextId.Value)
                : null),
        };
    }
    
    /// <summary>
    /// A null request sets all three fields to null, because each assignment uses the
    /// null-conditional operator.
    /// </summary>
    public async Task<Subscription> UpdateGeneralSettingsAsync(GeneralSettingsModel request)
    {
        var subscription = await GetSubscriptionAsync();
        // The nested null-conditional also clears the stored id when the request exists but has no
        // DefaultSecurityContext.
        subscription.DefaultSecurityContextId = request?.DefaultSecurityContext?.Id;
        subscription.IgnoreRevocationStatusUnknownByDefault = request?.IgnoreRevocationStatusUnknownByDefault;
        subscription.MinDaysToExtendArchivalSignature = request?.MinDaysToExtendArchivalSignature;
        // The event is added before SaveChangesAsync, which is the order every update in this
        // class follows.
        _eventService.AddEvent(EventTypes.SubscriptionSettingsChange, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id));
        await _entitiesRepository.SaveChangesAsync();
        return subscription;
    }
    
    #endregion
    
    #region Date/Time settings

    /// <summary>
    /// Current is null when nothing is stored. Cultures include both neutral and specific ones (for
    /// example "pt" and "pt-BR"), sorted by display name. Time zones keep the order the system
    /// returns them in.
    /// </summary>
    public DateTimeSettingsStateModel GetDateTimeSettings(Subscription sub)
    {
        return new DateTimeSettingsStateModel
        {
            Default = _modelConverter.ToModel(_clockDateTimeService.GetDefaultDateTimeSettings()),
            Current = sub.DateTimeSettings != null ? _modelConverter.ToModel(sub.DateTimeSettings) : null,
            Cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures | System.Globalization.CultureTypes.SpecificCultures)
                .Select(_modelConverter.ToSummary).OrderBy(c => c.DisplayName).ToList(),
            TimeZones = TimeZoneInfo.GetSystemTimeZones().Select(_modelConverter.ToSummary).ToList()
        };
    }

    /// <summary>
    /// A null request removes the stored date/time settings entirely. A non-null request replaces
    /// them with a new object after validation.
    /// </summary>
    public async Task<Subscription> UpdateDateTimeSettingsAsync(DateTimeSettingsModel request)
    {
        var subscription = await GetSubscriptionAsync();

        if (request != null)
        {
            // request.TimeZone and request.Culture are dereferenced directly, so both must be
            // non-null whenever request is. An empty time zone id skips validation and is stored
            // as given. TZConvert accepts both Windows and IANA ids.
            if (!string.IsNullOrEmpty(request.TimeZone.Id) &&
                !TZConvert.TryGetTimeZoneInfo(request.TimeZone.Id, out var timeZoneInfo))
            {
                throw new ApiException(ErrorCodesV2.TimeZoneInvalid, "The timezone is invalid");
            }

            // The culture is checked by constructing a CultureInfo, which throws for unknown
            // names. Any exception from that constructor becomes an ApiException.
            if (!string.IsNullOrEmpty(request.Culture.Id))
            {
                try
                {
                    // The instance is discarded and exists only to trigger the constructor's
                    // exception.
                    var _ = new System.Globalization.CultureInfo(request.Culture.Id);
                }
                catch
                {
                    throw new ApiException(ErrorCodesV2.TimeZoneInvalid, "The culture is invalid");
                }
            }
            
            // The whole DateTimeSettings object is replaced rather than edited field by field, so
            // a field left null in the request ends up null.
            subscription.DateTimeSettings = new DateTimeSettings
            {
                Format = request?.Format,
                TimeZoneId = request.TimeZone.Id,
                CultureId = request.Culture.Id,
                UseRequestCulture = request?.UseRequestCulture,
            };
        }
        else
        {
            subscription.DateTimeSettings = null;
        }

        _eventService.AddEvent(EventTypes.SubscriptionDateTimeSettingsChange, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id));
        await _entitiesRepository.SaveChangesAsync();
        
        return subscription;
    }

    #endregion
    
    #region PDF settings

    /// <summary>
    /// Default is built entirely from PdfConfig, including the right and bottom margins. Current is
    /// whatever the converter derives from the subscription.
    /// </summary>
    public SettingsStateModel<PdfSettingsModel> GetPdfSettings(Subscription sub)
    {
        return new SettingsStateModel<PdfSettingsModel>
        {
            Default = new PdfSettingsModel
            {
                MarkingPolicy = _pdfConfig.Value.MarkingPolicy,
                WatermarkBackgroundColor = _pdfConfig.Value.WatermarkBackgroundColor,
                WatermarkBackgroundOpacity = _pdfConfig.Value.WatermarkBackgroundOpacity,
                WhiteOverlayOpacity = _pdfConfig.Value.WhiteOverlayOpacity,
                QRCodeSize = _pdfConfig.Value.QRCodeSize,
                QRCodeMargin = _pdfConfig.Value.QRCodeMargin,
                LeftMargin = _pdfConfig.Value.LeftMargin,
                RightMargin = _pdfConfig.Value.RightMargin,
                TopMargin = _pdfConfig.Value.TopMargin,
                BottomMargin = _pdfConfig.Value.BottomMargin,
            },
            Current = _modelConverter.ToPdfSettingsModel(sub),
        };
    }
    
    /// <summary>
    /// Validation runs only for a non-null request. A null request clears every stored PDF field
    /// through the null-conditional assignments, and also removes the watermark image through the
    /// image branch below.
    /// </summary>
    public async Task<Subscription> UpdatePdfSettingsAsync(PdfSettingsModel request)
    {
        var subscription = await GetSubscriptionAsync();

        if (request != null)
        {
            validatePdfSettings(request);
        }
        subscription.PdfMarkingPolicy = request?.MarkingPolicy;
        subscription.PdfWatermarkBackgroundColor = request?.WatermarkBackgroundColor;
        subscription.PdfWatermarkBackgroundOpacity = request?.WatermarkBackgroundOpacity;
        subscription.PdfWhiteOverlayOpacity = request?.WhiteOverlayOpacity;
        subscription.PdfQRCodeSize = request?.QRCodeSize;
        subscription.PdfQRCodeMargin = request?.QRCodeMargin;
        subscription.PdfLeftMargin = request?.LeftMargin;
        subscription.PdfTopMargin = request?.TopMargin;
        
        // Image changes are detected by comparing ids. Example: stored A and requested B deletes A
        // from the assets folder and moves B from uploads into it. Stored A with a null request
        // deletes A and stores null. Equal ids touch neither blob storage nor the stored image
        // metadata.
        var currentImageId = subscription.PdfWatermarkImage?.Id;
        var newImageId = request?.WatermarkImage?.Id;
        if (newImageId != currentImageId)
        {
            // Delete the current image, if exists
            if (currentImageId != null)
            {
                // The old asset is deleted before the new upload is moved. If the move fails, the
                // subscription already has no stored image blob, while the entity still references
                // the old one because the save has not run.
                await _blobStorage.DeleteAsync(BlobStorageFolders.SubscriptionAssets, currentImageId.Value.ToString());
            }
            // Add the new image, if exists
            if (newImageId != null)
            {
                await _blobStorage.MoveAsync(BlobStorageFolders.Uploads, newImageId.Value.ToString(), BlobStorageFolders.SubscriptionAssets, newImageId.Value.ToString());
            }
            // Assigned only inside this branch, so an unchanged id keeps the existing metadata
            // object.
            subscription.PdfWatermarkImage = request?.WatermarkImage;
        }

        _eventService.AddEvent(EventTypes.SubscriptionPdfSettingsChange, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id));
        await _entitiesRepository.SaveChangesAsync();
        return subscription;
    }

    /// <summary>
    /// Unlike UpdatePdfSettingsAsync, this calls validatePdfSettings unconditionally, so request
    /// must be non-null. Each missing request value falls back to PdfConfig. The result is a marked
    /// sample PDF when marking succeeds and the unmarked sample otherwise.
    /// </summary>
    public async Task<FileReferenceModel> GeneratePdfSettingsPreviewAsync(PdfSettingsModel request)
    {
        validatePdfSettings(request);
        
        var options = new PdfMarkingOptions
        {
            WatermarkBackgroundColor = !string.IsNullOrWhiteSpace(request.WatermarkBackgroundColor) ? request.WatermarkBackgroundColor : _pdfConfig.Value.WatermarkBackgroundColor,
            WatermarkBackgroundOpacity = request.WatermarkBackgroundOpacity ?? _pdfConfig.Value.WatermarkBackgroundOpacity,
            WhiteOverlayOpacity = request.WhiteOverlayOpacity ?? _pdfConfig.Value.WhiteOverlayOpacity,
            QRCodeSize = request.QRCodeSize ?? _pdfConfig.Value.QRCodeSize,
            QRCodeMargin = request.QRCodeMargin ?? _pdfConfig.Value.QRCodeMargin,
            LeftMargin = request.LeftMargin ?? _pdfConfig.Value.LeftMargin,
            TopMargin = request.TopMargin ?? _pdfConfig.Value.TopMargin,
            RightMargin = _pdfConfig.Value.RightMargin,
            BottomMargin = _pdfConfig.Value.BottomMargin,
            WatermarkImageContent = await getWatermarkImageContentOrDefaultAsync(request.WatermarkImage)
        };
        
        // Both the sample stream and the temporary file are disposed when the method returns,
        // after the file reference has been created from the temporary stream.
        using var blankPdfStream = createBlankPdfStream();
        using var tempFile = _tempFileProvider.Create();

        // Returns false when the policy is Never, or when marking throws SignedPdfToMarkException
        // under any policy other than Always. In those cases the unmarked sample is returned
        // instead.
        bool applied = await tryApplyPdfMarksAsync(request.MarkingPolicy, blankPdfStream, options, tempFile.Stream);
        if (applied)
        {
            // The marking service leaves the output stream positioned at its end. Rewinding lets
            // the file reference read the content from the start.
            tempFile.Rewind();
            return await createFileReferenceAsync(tempFile.Stream);
        }

        // The input stream may already have been read by the marking attempt, so it is reset
        // before its bytes are copied unmarked into the temporary file.
        blankPdfStream.Position = 0;
        await blankPdfStream.CopyToAsync(tempFile.Stream);
        tempFile.Rewind();
        return await createFileReferenceAsync(tempFile.Stream);
    }

    /// <summary>
    /// The color must be '#' followed by exactly six hex digits in either case. "#1a2B3c" passes,
    /// while "#FFF" and "1A2B3C" fail. Null fields skip all checks, so a partial request is
    /// allowed.
    /// </summary>
    private static void validatePdfSettings(PdfSettingsModel request)
    {
        if (request.WatermarkBackgroundColor != null && !Regex.IsMatch(request.WatermarkBackgroundColor, "^#[0-9a-fA-F]{6}$"))
        {
            throw new ApiException(ErrorCodesV2.ValidationError, request.WatermarkBackgroundColor + " is not a valid watermark background color.");
        }
        // Opacities must lie in 0..1 inclusive. QR code size must lie in 0..5 and the margins in
        // 0..10. The right and bottom margins are not checked here.
        validateDoubleRange(request.WatermarkBackgroundOpacity, 0, 1, "watermark background opacity");
        validateDoubleRange(request.WhiteOverlayOpacity, 0, 1, "white overlay opacity");
        validateDoubleRange(request.QRCodeSize, 0, 5, "QR code size");
        validateDoubleRange(request.QRCodeMargin, 0, 10, "QR code margin");
        validateDoubleRange(request.LeftMargin, 0, 10, "left margin");
        validateDoubleRange(request.TopMargin, 0, 10, "top margin");
    }

    /// <summary>
    /// Both bounds are inclusive and null is always accepted. For QR code size, 5 passes and 5.01
    /// throws, with a message such as "5.01 is not a valid QR code size. Must be between 0 and 5."
    /// </summary>
    private static void validateDoubleRange(double? value, double min, double max, string fieldDescription)
    {
        if (value == null)
        {
            return;
        }
        if (value < min || value > max)
        {
            throw new ApiException(ErrorCodesV2.ValidationError, $"{value} is not a valid {fieldDescription}. Must be between {min} and {max}.");
        }
    }

    /// <summary>
    /// Looks the subscription up by the explicit id argument instead of the request context. The
    /// returned stream is not disposed here, so the caller owns it.
    /// </summary>
    public async Task<(Stream Content, string FileName, string MimeType)> GetWatermarkImageFileAsync(Guid subId)
    {
        var subscription = await _entitiesRepository.GetSubscriptionAsync(subId);
        if (subscription.PdfWatermarkImage is null)
        {
            throw new ApiException(ErrorCodesV2.PdfWatermarkImageNotFound, "This subscription does not have a watermark image");
        }
        // Reads from the assets folder only, because UpdatePdfSettingsAsync moves a saved
        // watermark there.
        var image = await _blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.SubscriptionAssets, subscription.PdfWatermarkImage.Id);
        return (image!, subscription.PdfWatermarkImage.Name, subscription.PdfWatermarkImage.ContentType);
    }

    /// <summary>
    /// A null policy is treated like any policy other than Never and Always: marking is attempted
    /// and a SignedPdfToMarkException is swallowed. Under Always the exception filter does not
    /// match, so the exception propagates. Other exception types propagate under every policy.
    /// </summary>
    private async Task<bool> tryApplyPdfMarksAsync(PdfMarkingPolicies? policy, Stream input, PdfMarkingOptions options, Stream output)
    {
        if (policy == PdfMarkingPolicies.Never)
        {
            return false;
        }

        try
        {
            // Uses CancellationToken.None, so the marking call cannot be cancelled from here.
            await _pdfMarkingService.AddValidationMarksAsync(input, options, "https://exemplo.com/validacao", output, CancellationToken.None);
            return true;
        }
        catch (SignedPdfToMarkException) when (policy != PdfMarkingPolicies.Always)
        {
            // If the policy is not "Always", and the exception indicates that the PDF is already signed or otherwise not suitable for marking,
            // we can ignore the exception and just not apply the marks.
            return false;
        }
    }

    /// <summary>
    /// Returns null when there is no image, or when neither folder holds content for its id. The
    /// marking options then carry no image content.
    /// </summary>
    private async Task<byte[]?> getWatermarkImageContentOrDefaultAsync(Spa.Api.UploadModel? watermarkImage)
    {
        if (watermarkImage == null)
        {
            return null;
        }
        // We check both the subscription assets and the uploads folder for the watermark image content.
        return await _blobStorage.GetIfExistsAsync(BlobStorageFolders.SubscriptionAssets, watermarkImage.Id) ??
            await _blobStorage.GetIfExistsAsync(BlobStorageFolders.Uploads, watermarkImage.Id);
    }

    /// <summary>
    /// Decodes an embedded base64 document into a new array and a new stream on each call, so every
    /// preview works on its own copy. Newlines and spaces left by the indented verbatim literal are
    /// removed before decoding.
    /// </summary>
    private MemoryStream createBlankPdfStream()
    {
        var content = Convert.FromBase64String(@"
				JVBERi0xLjQKMSAwIG9iago8PC9UeXBlL0NhdGFsb2cvUGFnZXMgMiAwIFI+PgplbmRvYmoKMiAw
				IG9iago8PC9UeXBlL1BhZ2VzL0tpZHNbMyAwIFJdL0NvdW50IDE+PgplbmRvYmoKMyAwIG9iago8
				PC9UeXBlL1BhZ2UvUGFyZW50IDIgMCBSL01lZGlhQm94WzAgMCA1OTUgODQyXS9SZXNvdXJjZXMg
				NCAwIFIvQ29udGVudHMgNSAwIFI+PgplbmRvYmoKNCAwIG9iago8PC9Gb250PDwvRjE8PC9UeXBl
				L0ZvbnQvU3VidHlwZS9UeXBlMS9CYXNlRm9udC9IZWx2ZXRpY2E+Pj4+Pj4KZW5kb2JqCjUgMCBv
				YmoKPDwvTGVuZ3RoIDQ0Pj4Kc3RyZWFtCkJUCi9GMSAxMiBUZgo1MCA4MDAgVGQKKFBERiBQcmV2
				aWV3IFNhbXBsZSkgVGoKRVQKZW5kc3RyZWFtCmVuZG9iagp4cmVmCjAgNgowMDAwMDAwMDAwIDY1
				NTM1IGYKMDAwMDAwMDAwOSAwMDAwMCBuCjAwMDAwMDAwNTggMDAwMDAgbgowMDAwMDAwMTE1IDAw
				MDAwIG4KMDAwMDAwMDIzMSAwMDAwMCBuCjAwMDAwMDAzMTQgMDAwMDAgbgp0cmFpbGVyCjw8L1Np
				emUgNi9Sb290IDEgMCBSPj4Kc3RhcnR4cmVmCjQwOAolJUVPRg==".Replace("\n", "").Replace(" ", ""));
        var stream = new MemoryStream(content);
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// The content type is always "application/pdf". Length is set afterwards from stream.Length,
    /// which is the full stream size whatever the current position.
    /// </summary>
    private async Task<FileReferenceModel> createFileReferenceAsync(Stream stream)
    {
        var result = await _fileReturner.GetFileReferenceAsync(stream, "application/pdf", false);
        result.Length = stream.Length;
        return result;
    }

    /// <summary>
    /// Merges stored subscription values with PdfConfig in the same way as the preview, but the
    /// color check here uses IsNullOrEmpty, so a stored whitespace string would be kept. The right
    /// and bottom margins always come from configuration.
    /// </summary>
    public async Task<PdfMarkingOptions> GetPdfMarkingOptionsAsync(Subscription subscription)
    {
        return new PdfMarkingOptions
        {
            WatermarkBackgroundColor = !string.IsNullOrEmpty(subscription.PdfWatermarkBackgroundColor) ? subscription.PdfWatermarkBackgroundColor : _pdfConfig.Value.WatermarkBackgroundColor,
            WatermarkBackgroundOpacity = subscription.PdfWatermarkBackgroundOpacity ?? _pdfConfig.Value.WatermarkBackgroundOpacity,
            WhiteOverlayOpacity = subscription.PdfWhiteOverlayOpacity ?? _pdfConfig.Value.WhiteOverlayOpacity,
            QRCodeSize = subscription.PdfQRCodeSize ?? _pdfConfig.Value.QRCodeSize,
            QRCodeMargin = subscription.PdfQRCodeMargin ?? _pdfConfig.Value.QRCodeMargin,
            LeftMargin = subscription.PdfLeftMargin ?? _pdfConfig.Value.LeftMargin,
            TopMargin = subscription.PdfTopMargin ?? _pdfConfig.Value.TopMargin,
            RightMargin = _pdfConfig.Value.RightMargin,
            BottomMargin = _pdfConfig.Value.BottomMargin,
            WatermarkImageContent = await getWatermarkImageContentOrDefaultAsync(subscription.PdfWatermarkImage)
        };
    }

    #endregion
    
    #region Bio settings

    /// <summary>
    /// Gets the bio settings for the subscription.
    /// </summary>
    public BioSettingsStateModel GetBioSettings(Subscription sub)
    {
        // Fetched once and reused for both provider lists in the defaults.
        var availableProviders = _bioService.GetAvailableProviders();
        return new BioSettingsStateModel
        {
            Default = new BioSettingsModel
            {
                AvailableFaceCaptureProviders = availableProviders.FaceCaptureProviders,
                AvailableFaceIdentityVerificationProviders = availableProviders.FaceIdentityVerificationProviders,
                AvailableBioSessionPlatformPreferences = Enum.GetValues<BioSessionPlatformPreferences>().ToList(),

                FaceCaptureProvider = _bioConfig.Value.DefaultFaceCaptureProvider,
                FaceIdentityVerificationProvider = _bioConfig.Value.DefaultFaceIdentityVerificationProvider,
                BioSessionPlatformPreference = _bioConfig.Value.DefaultPlatformPreference,
                DefaultVerifyFaceIdentityExternally = _bioConfig.Value.DefaultVerifyFaceIdentityExternally,
                AuthenticationVerifyFaceIdentityExternallyOnNoMatch = _bioConfig.Value.AuthenticationVerifyFaceIdentityExternallyOnNoMatch,
                UseLowQualityFaceAuthentication = _bioConfig.Value.UseLowQualityFaceAuthentication,
                MaxLowQualityAuthenticationMatchLevel = 5,
                Enrollment2dValidationFaceTecMinMatchLevel = _modelConverter.ToMatchLevelSetting(_bioConfig.Value.Enrollment2dValidationFaceTecMinMatchLevel, 1, 6),
                AuthenticationFaceTecMatch3d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(_bioConfig.Value.AuthenticationFaceTecMatch3d2dMinMatchLevel, 1, 9),
                AuthenticationFaceTecMatch2d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(_bioConfig.Value.AuthenticationFaceTecMatch2d2dMinMatchLevel, 1, 6),
                DocumentFaceMatch2d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(_bioConfig.Value.DocumentFaceMatch2d2dMinMatchLevel, 1, 6),
                DocumentFaceMatch3d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(_bioConfig.Value.DocumentFaceMatch3d2dMinMatchLevel, 1, 7),
                MaxBioSessionReturnUrlWhitelistedAuthorities = _bioConfig.Value.MaxBioSessionReturnUrlWhitelistedAuthorities,
                EnrollmentIdentifyDuplicates = _bioConfig.Value.Identification.DefaultEnrollmentIdentifyDuplicates,
            },
            Current = new BioSettingsModel
            {
                FaceCaptureProvider = sub.PreferredFaceCaptureProvider,
                FaceIdentityVerificationProvider = sub.FaceIdentityVerificationProvider,
                BioSessionPlatformPreference = sub.BioSessionPlatformPreference,
                DefaultVerifyFaceIdentityExternally = sub.DefaultVerifyFaceIdentityExternally,
                AuthenticationVerifyFaceIdentityExternallyOnNoMatch = sub.AuthenticationVerifyFaceIdentityExternallyOnNoMatch,
                UseLowQualityFaceAuthentication = sub.UseLowQualityFaceAuthentication,
                
                Enrollment2dValidationFaceTecMinMatchLevel = _modelConverter.ToMatchLevelSetting(sub.Enrollment2dValidationFaceTecMinMatchLevel),
                AuthenticationFaceTecMatch3d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(sub.AuthenticationFaceTecMatch3d2dMinMatchLevel),
                AuthenticationFaceTecMatch2d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(sub.AuthenticationFaceTecMatch2d2dMinMatchLevel),
                DocumentFaceMatch2d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(sub.DocumentFaceMatch2d2dMinMatchLevel),
                DocumentFaceMatch3d2dMinMatchLevel = _modelConverter.ToMatchLevelSetting(sub.DocumentFaceMatch3d2dMinMatchLevel),
                BioSessionReturnUrlWhitelistedAuthorities = sub.BioSessionReturnUrlWhitelistedAuthorities ?? [],
                AllowedBioSubjectIdentifierFormats = sub.AllowedBioSubjectIdentifierFormats ?? [],
                EnrollmentIdentifyDuplicates = sub.EnrollmentIdentifyDuplicates
            },
            BioIdentificationsEnabled = _identificationService.AreIdentificationsEnabledForSubscription(sub),
        };
    }
    
    /// <summary>
    /// Updates the bio settings of the subscription and records this action in the event log.
    /// </summary>
    public async Task<Subscription> UpdateBioSettingsAsync(BioSettingsModel request)
    {
        // A null request skips validation and clears every bio field, including the whitelist,
        // because the normalizer returns null for null input.
        var sub = await GetSubscriptionAsync();
        if (request != null)
        {
            validateMatchLevelsAndProviders(request, _bioService.GetAvailableProviders());
        }
        sub.PreferredFaceCaptureProvider = request?.FaceCaptureProvider;
        sub.FaceIdentityVerificationProvider = request?.FaceIdentityVerificationProvider;
        sub.BioSessionPlatformPreference = request?.BioSessionPlatformPreference;
        sub.DefaultVerifyFaceIdentityExternally = request?.DefaultVerifyFaceIdentityExternally;
        sub.AuthenticationVerifyFaceIdentityExternallyOnNoMatch = request?.AuthenticationVerifyFaceIdentityExternallyOnNoMatch;
        sub.UseLowQualityFaceAuthentication = request?.UseLowQualityFaceAuthentication;
        // Each match level setting is converted back to its stored value. A missing setting
        // becomes null.
        sub.Enrollment2dValidationFaceTecMinMatchLevel = request?.Enrollment2dValidationFaceTecMinMatchLevel?.GetMatchLevel();
        sub.AuthenticationFaceTecMatch3d2dMinMatchLevel = request?.AuthenticationFaceTecMatch3d2dMinMatchLevel?.GetMatchLevel();
        sub.AuthenticationFaceTecMatch2d2dMinMatchLevel = request?.AuthenticationFaceTecMatch2d2dMinMatchLevel?.GetMatchLevel();
        sub.DocumentFaceMatch2d2dMinMatchLevel = request?.DocumentFaceMatch2d2dMinMatchLevel?.GetMatchLevel();
        sub.DocumentFaceMatch3d2dMinMatchLevel = request?.DocumentFaceMatch3d2dMinMatchLevel?.GetMatchLevel();
        sub.AllowedBioSubjectIdentifierFormats = request?.AllowedBioSubjectIdentifierFormats;
        sub.EnrollmentIdentifyDuplicates = request?.EnrollmentIdentifyDuplicates;
        sub.BioSessionReturnUrlWhitelistedAuthorities = normalizeReturnUrlWhitelistedAuthorities(request?.BioSessionReturnUrlWhitelistedAuthorities);
        _eventService.AddEvent(EventTypes.SubscriptionBioSettingsChange, EntityTypes.Subscription, sub.Id, new SubscriptionSpecifier(sub.Id));
        await _entitiesRepository.SaveChangesAsync();
        return sub;
    }

    private List<string>? normalizeReturnUrlWhitelistedAuthorities(List<string>? authorities)
    {
        if (authorities == null)
        {
            return null;
        }

        if (authorities.Count > _bioConfig.Value.MaxBioSessionReturnUrlWhitelistedAuthorities)
        {
            throw new ApiException(ErrorCodesV2.ValidationError,
                $"The number of whitelisted authorities cannot exceed {_bioConfig.Value.MaxBioSessionReturnUrlWhitelistedAuthorities}.");
        }
        
        var whitelist = new List<string>();
        foreach (var authority in authorities)
        {
            if (string.IsNullOrWhiteSpace(authority))
            {
                continue;
            }
            
            // Entries must parse as absolute URIs, so a bare host without a scheme is rejected.
            if (!Uri.TryCreate(authority, UriKind.Absolute, out var uri))
            {
                throw new ApiException(ErrorCodesV2.ValidationError, "Invalid URI authority: " + authority);
            }
            
            // Only the scheme, host and port are allowed in the authority
            if (!string.IsNullOrEmpty(uri.AbsolutePath) && uri.AbsolutePath != "/")
            {
                throw new ApiException(ErrorCodesV2.ValidationError, "Only URI authority is allowed (scheme + host + port). Remove path from: " + authority);
            }
            if (!string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
            {
                throw new ApiException(ErrorCodesV2.ValidationError, "Only URI authority is allowed (scheme + host + port). Remove query/fragment from: " + authority);
            }
            
            // Keeps only scheme, host and non-default port. Uri normalizes the scheme and host to
            // lower case, so entries that differ only in case collapse during the duplicate check.
            string normalized = uri.GetLeftPart(UriPartial.Authority);
            if (!whitelist.Contains(normalized))
            {
                whitelist.Add(normalized);
            }
        }

        return whitelist.Count > 0 ? whitelist : null;
    }
    
    /// <summary>
    /// A null provider is skipped. A non-null provider must be in the currently available list.
    /// Each match level is checked against its own maximum.
    /// </summary>
    private static void validateMatchLevelsAndProviders(BioSettingsModel request, AvailableProviders availableProviders)
    {
        if (request.FaceCaptureProvider != null)
        {
            if (!availableProviders.FaceCaptureProviders.Contains(request.FaceCaptureProvider.Value))
            {
                throw new ApiException(ErrorCodesV2.BioUnavailableProvider, $"{request.FaceCaptureProvider} face capture provider is not currently available.");
            }
        }
        
        if (request.FaceIdentityVerificationProvider != null)
        {
            if (!availableProviders.FaceIdentityVerificationProviders.Contains(request.FaceIdentityVerificationProvider.Value))
            {
                throw new ApiException(ErrorCodesV2.BioUnavailableProvider, $"{request.FaceIdentityVerificationProvider} face identity verification provider is not currently available.");
            }
        }
        
        validateMatchLevel(request.Enrollment2dValidationFaceTecMinMatchLevel?.Value, 6, "enrollment 2D validation FaceTec");
        validateMatchLevel(request.AuthenticationFaceTecMatch3d2dMinMatchLevel?.Value, 9, "authentication 3D 2D FaceTec");
        validateMatchLevel(request.AuthenticationFaceTecMatch2d2dMinMatchLevel?.Value, 6, "authentication 2D 2D FaceTec");
        validateMatchLevel(request.DocumentFaceMatch2d2dMinMatchLevel?.Value, 6, "document face 2D 2D");
        validateMatchLevel(request.DocumentFaceMatch3d2dMinMatchLevel?.Value, 7, "document face 3D 2D");
    }

    /// <summary>
    /// The range is 1..max inclusive and null is accepted. For document face 3D 2D (max 7), 7
    /// passes while 0 and 8 throw.
    /// </summary>
    private static void validateMatchLevel(int? value, int max, string fieldDescription)
    {
        if (value == null)
        {
            return;
        }
        if (value < 1 || value > max)
        {
            throw new ApiException(ErrorCodesV2.BioInvalidMatchLevel, $"{value} is not a valid {fieldDescription} match level.");
        }
    }

    #endregion
    
    #region Bio session settings

    /// <summary>
    /// Returns the configured page settings as Default and the stored object as Current, which may
    /// be null.
    /// </summary>
    public SettingsStateModel<BioSessionPageSettings> GetBioSessionPageSettings(Subscription sub)
    {
        return new SettingsStateModel<BioSessionPageSettings>
        {
            Default = _bioConfig.Value.SessionPage,
            Current = sub.BioSessionPageSettings
        };
    }

    /// <summary>
    /// Works on a subscription passed in by the caller rather than GetSubscriptionAsync. Validation
    /// can change the settings object (filling empty message lists) before it is stored.
    /// </summary>
    public async Task UpdateBioSessionPageSettingsAsync(Subscription sub, BioSessionPageSettings? settings)
    {
        if (settings != null)
        {
            validateAndNormalizeBioSessionPageSettings(settings);
        }
        
        sub.BioSessionPageSettings = settings;
        _eventService.AddEvent(EventTypes.SubscriptionBioSessionPageSettingsChange, EntityTypes.Subscription, sub.Id, new SubscriptionSpecifier(sub.Id));
        await _entitiesRepository.SaveChangesAsync();
    }
    
    /// <summary>
    /// Nothing is checked when Messages is null. Otherwise at least one language is required and
    /// each must be en, pt or es.
    /// </summary>
    private static void validateAndNormalizeBioSessionPageSettings(BioSessionPageSettings settings)
    {
        if (settings.Messages != null)
        {
            var messageSettings = settings.Messages;
            if (messageSettings.Languages == null || messageSettings.Languages.Count == 0)
            {
                throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, "At least one language must be specified in messages");
            }
            
            // The set uses the default case-sensitive string comparer, so "EN" is rejected.
            var supportedLanguages = new HashSet<string> { "en", "pt", "es" };
            foreach (var lang in messageSettings.Languages)
            {
                if (!supportedLanguages.Contains(lang))
                {
                    throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"Language {lang} is not supported. Supported languages are: {string.Join(", ", supportedLanguages)}");
                }
            }

            // Showing the landing step requires a non-empty landing step dictionary that contains
            // a "Default" key.
            if (messageSettings.ShowLandingStep)
            {
                if (messageSettings.LandingStep == null || messageSettings.LandingStep.Count == 0)
                {
                    throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, "Messages for landing step cannot be null when ShowLandingStep is true");
                }
                
                if (!messageSettings.LandingStep.ContainsKey("Default"))
                {
                    throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, "Messages for landing step must contain a 'Default' value when ShowLandingStep is true");
                }
            }
            
            // This runs even when ShowLandingStep is false, so any landing step entries supplied
            // are still validated. Each key must be "Default" or a BioSessionTypes name, matched
            // case-sensitively.
            if (messageSettings.LandingStep?.Count > 0)
            {
                foreach (var kvp in messageSettings.LandingStep)
                {
                    if (kvp.Key != "Default" && !Enum.TryParse(kvp.Key, false, out BioSessionTypes _))
                    {
                        throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"Invalid BioSessionType key in landing step messages: {kvp.Key}");
                    }
                    
                    // Every landing step value is required, so a null entry throws.
                    validateAndNormalizeBioSessionStepMessages(messageSettings.Languages, kvp.Value, "Messages.LandingStep.Key", required: true);
                }
            }
            
            // These two steps are optional. A null step passes, but a present step is fully
            // validated.
            validateAndNormalizeBioSessionStepMessages(messageSettings.Languages, messageSettings.PreferMobileStep, "Messages.PreferMobileStep");
            validateAndNormalizeBioSessionStepMessages(messageSettings.Languages, messageSettings.RequireMobileStep, "Messages.RequireMobileStep");
        }
    }

    /// <summary>
    /// Validates that all languages are included in the messages and that message values are not empty.
    /// </summary>
    private static void validateAndNormalizeBioSessionStepMessages(HashSet<string> languages, 
        BioSessionStepMessages? step, string stepName, bool required = false)
    {
        // A null step throws only when required is true.
        if (step == null)
        {
            if (required)
            {
                throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"{stepName} cannot be null");
            }
            return;
        }
        
        // Null Messages is replaced with an empty list. This mutation stays on the settings object
        // that the caller stores.
        step.Messages ??= [];
        for (int i = 0; i < step.Messages.Count; i++)
        {
            // The index is included in the name so errors point at the exact entry, for example
            // "Messages.PreferMobileStep.Messages[2]".
            validateDynamicI18nMessage(languages, step.Messages[i], $"{stepName}.{nameof(step.Messages)}[{i}]");
        }
        // Title and both button texts may be null, because required defaults to false.
        validateDynamicI18nMessage(languages, step.Title, stepName + "." + nameof(step.Title));
        validateDynamicI18nMessage(languages, step.CancelButton, stepName + "." + nameof(step.CancelButton));
        validateDynamicI18nMessage(languages, step.ContinueButton, stepName + "." + nameof(step.ContinueButton));
    }
    
    /// <summary>
    /// Validates that all languages are included in the messages and that message values are not null or empty.
    /// </summary>
    private static void validateDynamicI18nMessage(HashSet<string> languages, DynamicI18nMessage? i18n, string messageName, bool required = false)
    {
        // Checks both directions: every configured language must be present with a non-empty
        // value, and no extra language key is allowed. With languages {en, pt} and messages {en:
        // "Hi", es: "Hola"}, the first loop fails on the missing pt before es is reached.
        // i18n.Message must be non-null.
        if (i18n == null)
        {
            if (required)
            {
                throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"{messageName} cannot be null");
            }
            return;
        }
        
        foreach (var lang in languages)
        {
            if (!i18n.Message.TryGetValue(lang, out var message))
            {
                throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"Language {lang} is missing in {messageName}");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"Message for language {lang} in {messageName} cannot be null or empty");
            }
        }
        
        foreach (var lang in i18n.Message.Keys)
        {
            if (!languages.Contains(lang))
            {
                throw new ApiException(ErrorCodesV2.BioSessionMessageSettingsInvalid, $"Language {lang} in {messageName} is not included in the list of supported languages");
            }
        }
    }
    
    /// <summary>
    /// Lists every capture type and capture policy enum value so the choices can be offered
    /// alongside the configured default.
    /// </summary>
    public BioSessionGeolocationSettingsStateModel GetBioSessionGeolocationSettings(Subscription sub)
    {
        return new BioSessionGeolocationSettingsStateModel
        {
            Default = _bioConfig.Value.Geolocation,
            Current = sub.BioSessionGeolocationSettings,
            AvailableCaptureTypes = Enum.GetValues<BioSessionGeolocationCaptureTypes>().ToList(),
            AvailableCapturePolicies = Enum.GetValues<BioSessionGeolocationCapturePolicies>().ToList()
        };
    }

    /// <summary>
    /// Stores the settings without any validation. Passing null clears them.
    /// </summary>
    public async Task UpdateBioSessionGeolocationSettingsAsync(Subscription sub, BioSessionGeolocationSettings? settings)
    {
        sub.BioSessionGeolocationSettings = settings;
        _eventService.AddEvent(EventTypes.SubscriptionBioSessionGeolocationSettingsChange, EntityTypes.Subscription, sub.Id, new SubscriptionSpecifier(sub.Id));
        await _entitiesRepository.SaveChangesAsync();
    }
    
    #endregion

    #region Webhook Settings

    /// <summary>
    /// A null model removes the webhook settings. Otherwise, when IsWebhookEnabled is false a new
    /// WebhookSettings replaces the stored one. When it is true, the existing object is edited in
    /// place and must be non-null for the assignments below.
    /// </summary>
    public async Task<Subscription> UpdateWebhookSettingsAsync(WebhookSettingsModel webhookSettingsModel)
    {
        var sub = await GetSubscriptionAsync();
        if (webhookSettingsModel != null)
        {
            if (!sub.IsWebhookEnabled)
            {
                sub.WebhookSettings = new WebhookSettings();
            }
            sub.WebhookSettings.Url = webhookSettingsModel.Url;
            sub.WebhookSettings.AuthType = webhookSettingsModel.AuthType;
            sub.WebhookSettings.Secret = webhookSettingsModel.Secret;
            sub.WebhookSettings.Enabled = webhookSettingsModel.Enabled;
        }
        else
        {
            sub.WebhookSettings = null;
        }

        _eventService.AddEvent(EventTypes.SubscriptionWebhookSettingsChange, EntityTypes.Subscription, sub.Id, new SubscriptionSpecifier(sub.Id));
        await _entitiesRepository.SaveChangesAsync();
        return sub;
    }

    /// <summary>
    /// Current is never null: with nothing stored, it is an empty model equal to Default.
    /// </summary>
    public SettingsStateModel<WebhookSettingsModel> GetWebhookSettingsState(Subscription subscription)
    {
        var webhookSettings = subscription.WebhookSettings;
        return new SettingsStateModel<WebhookSettingsModel>
        {
            Default = new WebhookSettingsModel(),
            Current = webhookSettings != null ? new WebhookSettingsModel()
            {
                AuthType = webhookSettings.AuthType,
                Url = webhookSettings.Url,
                Secret = webhookSettings.Secret,
                Enabled = webhookSettings.Enabled
            } : new WebhookSettingsModel()
        };
    }

    #endregion
    
    #region Acceptable Patterns Settings

    /// <summary>
    /// Default is an empty list, and stored null patterns are also reported as an empty list.
    /// </summary>
    public SettingsStateModel<AcceptablePatternsSettingsModel> GetAcceptablePatternsState(Subscription subscription)
    {
        return new SettingsStateModel<AcceptablePatternsSettingsModel>
        {
            Default = new AcceptablePatternsSettingsModel
            {
                Patterns = [],
            },
            Current = new AcceptablePatternsSettingsModel
            {
                Patterns = subscription.AcceptableFileNamePatterns ?? [],
            }
        };
    }
    
    /// <summary>
    /// The list is stored exactly as given, including null, with no validation of the patterns.
    /// </summary>
    public async Task<Subscription> UpdateAcceptablePatternsAsync(List<Api.Documents.AcceptableFileNamePattern> acceptablePatterns)
    {
        var subscription = await GetSubscriptionAsync();
        subscription.AcceptableFileNamePatterns = acceptablePatterns;
        _eventService.AddEvent(EventTypes.SubscriptionAcceptablePatternsChange, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id));
        await _entitiesRepository.SaveChangesAsync();
        return subscription;
    }
    
    #endregion

    #region File Validation API Settings
    
    /// <summary>
    /// Returns the settings object rather than the subscription, so the result is null after a
    /// clear. The new-or-edit rule mirrors the webhook update: a fresh object is created when
    /// IsFileValidationApiEnabled is false.
    /// </summary>
    public async Task<FileValidationApiSettings> UpdateFileValidationSettingsAsync(FileValidationSettingsModel fileValidationSettingsModel)
    {
        var subscription = await GetSubscriptionAsync();
        if (fileValidationSettingsModel != null)
        {
            if (!subscription.IsFileValidationApiEnabled)
            {
                subscription.FileValidationApiSettings = new FileValidationApiSettings();
            }
            subscription.FileValidationApiSettings.Url = fileValidationSettingsModel.Url;
            subscription.FileValidationApiSettings.AuthType = fileValidationSettingsModel.AuthType;
            subscription.FileValidationApiSettings.Secret = fileValidationSettingsModel.Secret;
            subscription.FileValidationApiSettings.AcceptOnError = fileValidationSettingsModel.AcceptOnError;
            subscription.FileValidationApiSettings.Enabled = fileValidationSettingsModel.Enabled;
        }
        else
        {
            subscription.FileValidationApiSettings = null;
        }

        _eventService.AddEvent(EventTypes.SubscriptionFileValidationSettingsChange, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id));
        await _entitiesRepository.SaveChangesAsync();
        return subscription.FileValidationApiSettings;
    }

    /// <summary>
    /// Takes the settings object directly instead of a subscription, so the caller chooses its
    /// source.
    /// </summary>
    public SettingsStateModel<FileValidationSettingsModel> GetFileValidationSettingsState(FileValidationApiSettings? fileValidationApiSettings)
    {
        return new SettingsStateModel<FileValidationSettingsModel>
        {
            Default = new FileValidationSettingsModel(),
            Current = getFileValidationSettingsModel(fileValidationApiSettings)
        };
    }

    /// <summary>
    /// Null maps to an empty model, matching Default.
    /// </summary>
    private FileValidationSettingsModel getFileValidationSettingsModel(FileValidationApiSettings? fileValidationApiSettings)
    {
        if (fileValidationApiSettings == null)
        {
            return new FileValidationSettingsModel();
        }
        return new FileValidationSettingsModel
        {
            AuthType = fileValidationApiSettings.AuthType,
            Url = fileValidationApiSettings.Url,
            Secret = fileValidationApiSettings.Secret,
            AcceptOnError = fileValidationApiSettings.AcceptOnError,
            Enabled = fileValidationApiSettings.Enabled,
        };
    }

    #endregion

    #region Themes Settings

    /// <summary>
    /// New logos are copied rather than moved, so the uploads stay in place. AssetsVersion rises
    /// only when a logo is added or everything is cleared. A request that changes only Theme leaves
    /// it unchanged.
    /// </summary>
    public async Task<Subscription> UpdateThemeSettingsAsync(ThemeSettingsModel request)
    {
        var sub = await GetSubscriptionAsync();
        var assetsChanged = false;
        if (request != null)
        {
            sub.Theme = request.Theme;
            if (request.NewLightLogo != null)
            {
                await _blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.NewLightLogo.Id, BlobStorageFolders.SubscriptionAssets, request.NewLightLogo.Id);
                sub.LightLogo = request.NewLightLogo;
                assetsChanged = true;
            }
            if (request.NewDarkLogo != null)
            {
                await _blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.NewDarkLogo.Id, BlobStorageFolders.SubscriptionAssets, request.NewDarkLogo.Id);
                sub.DarkLogo = request.NewDarkLogo;
                assetsChanged = true;
            }
        }
        else
        {
            // A null request clears the theme and both logos together and counts as an asset
            // change.
            sub.Theme = null;
            sub.LightLogo = null;
            sub.DarkLogo = null;
            assetsChanged = true;
        }
        if (assetsChanged)
        {
            // Incremented by one per update. GetThemeSettingsState exposes the value as
            // AssetsVersion.
            sub.AssetsVersion += 1;
        }
        
        _eventService.AddEvent(EventTypes.SubscriptionThemeSettingsChange, EntityTypes.Subscription, sub.Id, new SubscriptionSpecifier(sub.Id));
        await _entitiesRepository.SaveChangesAsync();
        return sub;
    }

    /// <summary>
    /// Clears one asset through SetAsset and always bumps AssetsVersion. It logs the same event
    /// type as a theme update.
    /// </summary>
    public async Task<Subscription> RemoveAssetAsync(SubscriptionAssetTypes assetName)
    {
        var sub = await GetSubscriptionAsync();
        sub.SetAsset(assetName, null);
        sub.AssetsVersion += 1;
        _eventService.AddEvent(EventTypes.SubscriptionThemeSettingsChange, EntityTypes.Subscription, sub.Id, new SubscriptionSpecifier(sub.Id));
        await _entitiesRepository.SaveChangesAsync();
        return sub;
    }

    /// <summary>
    /// Default is always null. The theme list comes from configuration, mapped through ThemeModel.
    /// The logo flags only report whether a logo reference is stored.
    /// </summary>
    public ThemeSettingsStateModel GetThemeSettingsState(Subscription sub)
    {
        return new ThemeSettingsStateModel
        {
            Current = sub.Theme,
            Default = null,
            AssetsVersion = sub.AssetsVersion,
            Themes = _themesConfig.Value.Themes.ConvertAll(ThemeModel),
            HasLightLogo = sub.LightLogo is not null,
            HasDarkLogo = sub.DarkLogo is not null
        };
    }
    
    /// <summary>
    /// Public mapper used as a method group in ConvertAll. Only Name, Accent and Primary are
    /// copied.
    /// </summary>
    public ThemeModel ThemeModel(Theme theme)
    {
        return new ThemeModel
        {
            Name = theme.Name,
            Accent = theme.Accent,
            Primary = theme.Primary
        };
    }

    #endregion
}
