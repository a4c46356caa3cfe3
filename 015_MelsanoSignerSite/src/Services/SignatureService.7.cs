using Melsano.Commons.BlobStorage;
using Melsano.Commons.TrustArbitrator;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.CloudSignatureSession;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Melsano.Signer.Site.Services
{
    public partial class SignatureService
    {
        private readonly ILogger<SignatureService> logger;
        private readonly ModelConverter mc;
        private readonly BlobStorage blobStorage;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<VisualRepresentationConfig> visualRepresentationConfig;
        private readonly SignatureImageService signatureImageService;
        private readonly IStringLocalizer<SignatureService> signatureServiceLocalizer;
        private readonly SettingService settingService;
        private readonly ITrustArbitratorService arbitratorService;
        private readonly AppDbContext dbContext;
        private readonly ITimeService timeService;
        private readonly IOptions<AmpliaConfig> ampliaConfig;
        private readonly IAmpliaService ampliaService;
        private readonly DocumentMarkService documentMarkService;
        private readonly TimestamperConfig timestamperConfig;
        private readonly ITimestampRequesterFactory timestampRequesterFactory;
        private readonly XadesOptionsService xadesOptionsService;
        private readonly XadesOptionsRepository xadesOptionsRepository;
        private readonly XmlNamespaceRepository xmlNamespaceRepository;
        private readonly IAuthenticationSignatureHelper authenticationSignatureHelper;
        private readonly UserService userService;
        private readonly ElectronicSignatureConfig electronicSignatureConfig;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly PkiMarkHelper pkiMarkHelper;
        private readonly IOptions<HealthDocumentConfig> healthDocumentConfig;
        private readonly SubscriptionService subscriptionService;
        private readonly FlowActionService flowActionService;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly IOptions<TrustServicesConfig> trustServicesConfig;
        private readonly ITrustServicesManager trustServicesManager;
        private readonly CloudSignatureSessionService cloudSignatureSessionService;
        private readonly ITrustArbitratorServiceFactory trustArbitratorServiceFactory;
        private readonly SecurityContextRepository securityContextRepository;
        private readonly FlowActionRepository flowActionRepository;
        private readonly SignatureTypesConfig signatureTypesConfig;
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly IdentifierScopeConfig identifierScopeConfig;
        private const string DigitallySignedResource = "digitally-signed-by";
        private const string ElectronicallySignedResource = "electronically-signed-by";

        public SignatureService(ILogger<SignatureService> logger,
            ModelConverter mc,
            BlobStorage blobStorage,
            ExceptionBuilder exception,
            IOptions<VisualRepresentationConfig> visualRepresentationConfig,
            SignatureImageService signatureImageService,
            IStringLocalizer<SignatureService> signatureServiceLocalizer,
            SettingService settingService,
            ITrustArbitratorService arbitratorService,
            AppDbContext dbContext,
            ITimeService timeService,
            IOptions<AmpliaConfig> ampliaConfig,
            IAmpliaService ampliaService,
            DocumentMarkService documentMarkService,
            IOptions<TimestamperConfig> timestamperConfig,
            XadesOptionsService xadesOptionsService,
            XadesOptionsRepository xadesOptionsRepository,
            XmlNamespaceRepository xmlNamespaceRepository,
            IAuthenticationSignatureHelper authenticationSignatureHelper,
            UserService userService,
            IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
            IdentifierHandlerProvider identifierHandlerProvider,
            IOptions<AppGeneralConfig> generalConfig,
            PkiMarkHelper pkiMarkHelper,
            IOptions<HealthDocumentConfig> healthDocumentConfig,
            SubscriptionService subscriptionService,
            FlowActionService flowActionService,
            SubscriptionRepository subscriptionRepository,
            IOptions<TrustServicesConfig> trustServicesConfig,
            ITrustServicesManager trustServicesManager,
            CloudSignatureSessionService cloudSignatureSessionService,
            ITrustArbitratorServiceFactory trustArbitratorServiceFactory,
            IOptions<SignatureTypesConfig> signatureTypesConfig,
            SecurityContextRepository securityContextRepository,
            FlowActionRepository flowActionRepository,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            ITimestampRequesterFactory timestampRequesterFactory)
        {
            this.timestampRequesterFactory = timestampRequesterFactory;
            this.logger = logger;
            this.mc = mc;
            this.blobStorage = blobStorage;
            this.exception = exception;
            this.visualRepresentationConfig = visualRepresentationConfig;
            this.signatureImageService = signatureImageService;
            this.signatureServiceLocalizer = signatureServiceLocalizer;
            this.settingService = settingService;
            this.arbitratorService = arbitratorService;
            this.dbContext = dbContext;
            this.timeService = timeService;
            this.ampliaConfig = ampliaConfig;
            this.ampliaService = ampliaService;
            this.documentMarkService = documentMarkService;
            this.timestamperConfig = timestamperConfig.Value;
            this.xadesOptionsService = xadesOptionsService;
            this.xadesOptionsRepository = xadesOptionsRepository;
            this.xmlNamespaceRepository = xmlNamespaceRepository;
            this.authenticationSignatureHelper = authenticationSignatureHelper;
            this.userService = userService;
            this.electronicSignatureConfig = electronicSignatureConfig.Value;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.generalConfig = generalConfig;
            this.pkiMarkHelper = pkiMarkHelper;
            this.healthDocumentConfig = healthDocumentConfig;
            this.subscriptionService = subscriptionService;
            this.flowActionService = flowActionService;
            this.subscriptionRepository = subscriptionRepository;
            this.trustServicesConfig = trustServicesConfig;
            this.trustServicesManager = trustServicesManager;
            this.cloudSignatureSessionService = cloudSignatureSessionService;
            this.trustArbitratorServiceFactory = trustArbitratorServiceFactory;
            this.securityContextRepository = securityContextRepository;
            this.flowActionRepository = flowActionRepository;
            this.signatureTypesConfig = signatureTypesConfig.Value;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.identifierScopeConfig = identifierScopeConfig.Value;
        }

        /// <summary>
        /// Built fresh on every access, so changing failure levels here never alters a shared
        /// policy instance; the ignored validation types become warnings for both the signature and
        /// its timestamps, and AC resolution is never treated as a failure.
        /// </summary>
        private PadesPolicySpec electronicPadesPolicySpec
        {
            get
            {
                var electronicPolicy = PadesPolicySpec.GetBasic(TrustArbitrators.PkiBrazil);
                electronicSignatureIgnoredValidationTypes.ForEach(t => electronicPolicy.SetFailureLevel(t, ValidationFailureLevels.Warning));
                electronicSignatureIgnoredValidationTypes.ForEach(t => electronicPolicy.StamperSpecs.TimestampValidationSpec.SetFailureLevel(t, ValidationFailureLevels.Warning));
                electronicPolicy.SetFailureLevel(ValidationItemTypes.AcResolution, ValidationFailureLevels.Ok);
                return electronicPolicy;
            }
        }

        /// <summary>
        /// CAdES-BES policy with no trust arbitrator; the ignored validation types are downgraded
        /// to warnings only, not cleared.
        /// </summary>
        private CadesPolicySpec electronicCadesPolicySpec
        {
            get
            {
                var electronicPolicy = CadesPolicySpec.GetCadesBes(default(ITrustArbitrator));
                electronicSignatureIgnoredValidationTypes.ForEach(t => electronicPolicy.SetFailureLevel(t, ValidationFailureLevels.Warning));
                return electronicPolicy;
            }
        }

        /// <summary>
        /// A stamp is drawn only when the subscription enables visual representation and either the
        /// caller supplied an explicit mark or automatic positioning is allowed both globally and
        /// for this request.
        /// </summary>
        private async Task<bool> shouldSetVisualRepresentationAsync(
            DocumentMarkDto signatureMark,
            bool disableAutomaticSignaturePositioning = false,
            Guid? subscriptionId = null)
        {
            var showVisualRepresentation = await subscriptionService.GetVisualRepresentationEnabledAsync(subscriptionId);
            return showVisualRepresentation && (
                    signatureMark != null
                    || (
                        !visualRepresentationConfig.Value.DisableAutomaticSignaturePositioning
                        && !disableAutomaticSignaturePositioning
                       )
            );
        }

        public async Task<StartSignatureResponse> StartSignatureAsync(MemoryStream file, string mimeType, PKCertificate pkCert, User user, SignatureImage signatureImage,
            DocumentMarkDto signatureMark, SignatureCallbackArgument callbackArgument, bool isFirstSignature, int? userTimeZoneOffset, int? numberOfExtraPagesToNotarize = null,
            bool isAuthentication = false, Guid? attributeCertificateId = null, FlowAction flowAction = null, AuthenticationProfile authProfile = null, bool forceCadesSignature = false,
            bool noChangesAfterSignature = false, string title = null, Subscription subscription = null, NotaryTypes? notaryTypes = null, SignatureImageUploadModel signatureImageUpload = null, SignatureTypes signatureType = SignatureTypes.DefaultSignatureMethod,
            Guid? securityContextId = null, bool? timestampEnabled = null)
        {
            var trustArbitrator = await getTrustArbitratorAsync(signatureType, securityContextId);

            StartSignatureResponseDto result;
            try
            {
                // Format is chosen by MIME type: PDF gets PAdES, XML types get XAdES, and
                // everything else, or any file when forceCadesSignature is set, gets CAdES.
                if (forceCadesSignature is false && mimeType == "application/pdf")
                {
                    var certName = pkCert.PkiBrazil?.Responsavel ?? pkCert.SubjectDisplayName;

                    PadesVisualRepresentation2 visualRepresentation = null;
                    // noChangesAfterSignature is passed as the flag that disables automatic
                    // positioning, so such documents are stamped only at an explicit mark.
                    var shouldSetVisualRepresentation = await shouldSetVisualRepresentationAsync(signatureMark, noChangesAfterSignature, subscription?.Id);
                    // Notarized documents never get the signer stamp built here.
                    if (shouldSetVisualRepresentation && notaryTypes is null)
                    {
                        // The flow action's identifier type for this user takes precedence; only
                        // without one is the type inferred from the certificate.
                        var identifierType = flowAction?.GetIdentifierTypeForUser(user) ?? identifierHandlerProvider.InferTypeFromCertificate(pkCert);
                        var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifierType);
                        var companyInfo = identifierHandler.GetCompanyInfoFromPkCertificate(pkCert);
                        
                        IdentifierDto identifier = new IdentifierDto(identifierHandler.GetIdentifierFromPkCertificate(pkCert), identifierType, false);
                        // A flow action's title overrides any title passed by the caller, even a
                        // null one.
                        title = flowAction != null ? flowAction.Title : title;

                        visualRepresentation = await GetSignatureVisualRepresentationAsync(
                            file,
                            signatureMark,
                            certName,
                            identifier,
                            pkCert.IssuerDisplayName,
                            signatureImage,
                            userTimeZoneOffset,
                            user,
                            numberOfExtraPagesToNotarize,
                            isAuthentication: isAuthentication,
                            title: title,
                            authProfile: authProfile,
                            documentKey: callbackArgument.FastSignatureDocumentKey,
                            companyIdentifier: companyInfo.Item1,
                            subscriptionId: subscription?.Id,
                            signatureImageUpload: signatureImageUpload,
                            companyName: companyInfo.Item2
                            );
                    }
                    result = await startPadesSignatureAsync(file, pkCert, visualRepresentation, callbackArgument, attributeCertificateId, flowAction?.Title, noChangesAfterSignature, false, subscription, trustArbitrator, timestampEnabled);
                }
                else if (forceCadesSignature is false && Classes.Constants.MimeTypes.Xml.Contains(mimeType))
                {
                    XadesOptions options = null;

                    if (flowAction is not null)
                    {
                        var xadesOptions = await xadesOptionsRepository.SelectByFlowActionIdAsync(flowAction.Id);
                        options = xadesOptions;
                    }

                    result = await startXadesSignatureAsync(file, pkCert, callbackArgument, options, subscription, trustArbitrator, timestampEnabled);
                }
                else
                {
                    // Only the CAdES path records whether this is the first signature, before the
                    // start call reads the callback argument.
                    callbackArgument.IsFirstSignature = isFirstSignature;
                    result = await startCadesSignatureAsync(file, pkCert, callbackArgument, subscription, trustArbitrator, timestampEnabled);
                }
            }
            catch (ValidationException validationEx)
            {
                return new StartSignatureResponse
                {
                    Success = false,
                    ValidationResults = mc.ToModel(validationEx.ValidationResults)
                };
            }
            catch (Exception ex)
            {
                // Both the platform's and iTextSharp's PDF exceptions map to the same API error
                // codes; anything else is rethrown with its original stack.
                if (ex is InvalidPdfException or iTextSharp.text.exceptions.InvalidPdfException)
                    throw exception.Api(ErrorCodes.InvalidPdf);
                else if (ex is PasswordProtectedPdfException or iTextSharp.text.pdf.BadPasswordException)
                    throw exception.Api(ErrorCodes.PasswordProtectedPdf);

                throw;
            }

            return new StartSignatureResponse
            {
                Success = true,
                Token = result.Token,
                ToSignHash = result.ToSignHash,
                DigestAlgorithm = result.DigestAlgorithm.Oid
            };
        }

        /// <summary>
        /// Builds the PAdES stamp: image, position (automatic when no mark is given, manual in PDF
        /// points otherwise) and signer text. A supplied signatureMark is mutated in place to
        /// record how the stamp was built.
        /// </summary>
        public async Task<PadesVisualRepresentation2> GetSignatureVisualRepresentationAsync(
            MemoryStream file,
            DocumentMarkDto signatureMark,
            string name, IdentifierDto identifier,
            string issuerName,
            SignatureImage signatureImage,
            int? userTimeZoneOffset,
            User user,
            int? numberOfExtraPagesToNotarize = null,
            bool isElectronic = false,
            bool isAuthentication = false,
            string title = null,
            AuthenticationProfile authProfile = null,
            string documentKey = null,
            string companyName = null,
            string companyIdentifier = null,
            Guid? subscriptionId = null,
            SignatureImageUploadModel signatureImageUpload = null)
        {
            var signatureImageMimeType = "";
            var visualRepresentationSettings = await settingService.GetVisualRepresentationSettingsAsync();

            // set image
            byte[] imageContent;
            if (isAuthentication)
            {
                // Authentication stamps need an authentication profile and a document key; the
                // image is generated from them and the profile's company image, if it has one.
                if (authProfile is null)
                    throw exception.Api(ErrorCodes.SendAuthenticationFlowActionForbidden_CreateFirstAuthenticationProfile);

                if (string.IsNullOrEmpty(documentKey))
                    throw new Exception("An authentication attempt was made with no document key");

                byte[] authProfileImageContent = null;

                if (!string.IsNullOrEmpty(authProfile.ImageStorageId))
                {
                    var (imageBytes, imageMimeType) = await userService.GetAuthenticationProfileCompanyImageAsync(authProfile);
                    authProfileImageContent = imageBytes;
                    signatureImageMimeType = imageMimeType;
                }

                imageContent = authenticationSignatureHelper.GetAuthenticationVisualRepresentationImage(
                    name,
                    identifier.Value,
                    authProfile,
                    documentKey,
                    authProfileImageContent
                );
            }
            else
            {
                (signatureImage, imageContent, signatureImageMimeType) = await GetSignatureImageContentAsync(signatureImage, subscriptionId, signatureImageUpload, user);
            }

            // Authentication stamps and signatures without a signature image carry no text
            // configuration, so the text is always aligned to the top in those cases.
            var noTextConfig = isAuthentication || signatureImage == null;
            var alignTextOnTop = noTextConfig || !signatureImage.AlignTextOnMiddle;

            // set size, position, container and orientation
            PadesSize signatureImageSize;
            PadesVisualPositioning position;
            PadesVisualRectangle verticalTextPosition;
            if (signatureMark == null)
            {
                signatureImageSize = isAuthentication
                    ? new PadesSize(visualRepresentationConfig.Value.AuthenticationSignatureWidthCentimetersOnA4, visualRepresentationConfig.Value.AuthenticationSignatureHeightCentimetersOnA4)
                    : new PadesSize(visualRepresentationConfig.Value.SignatureWidthCentimetersOnA4, visualRepresentationConfig.Value.SignatureHeightCentimetersOnA4);

                position = new PadesVisualAutoPositioning
                {
                    MeasurementUnits = PadesMeasurementUnits.Centimeters,
                    PageNumber = numberOfExtraPagesToNotarize is null ? -1 : -(numberOfExtraPagesToNotarize.Value + 1), //Ultima página
                    SignatureRectangleSize = signatureImageSize,
                    Container = new PadesVisualRectangle
                    {
                        Left = 1,
                        Right = 1,
                        Bottom = 1,
                        Height = 3.33
                    }
                };

                // Margins are percentages of the stamp size: with a multiplier of 5 and a 10 cm
                // wide stamp, the horizontal margin is 5 * 10 / 100 = 0.5 cm on each side.
                var verticalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * signatureImageSize.Height / 100;
                var horizontalMargin = visualRepresentationConfig.Value.TextHorizontalMarginMultiplier * signatureImageSize.Width / 100;

                // left and right margins to give space for the text
                verticalTextPosition = new PadesVisualRectangle
                {
                    Left = horizontalMargin,
                    Right = horizontalMargin,
                    Top = alignTextOnTop ? verticalMargin : visualRepresentationConfig.Value.SignatureHeightCentimetersOnA4 / 2,
                    Bottom = verticalMargin
                };
            }
            else
            {
                signatureMark.AlignTextOnTop = alignTextOnTop;
                signatureMark.IsReadyToBeStamped = true;
                signatureMark.IsStampedOnCMS = true;

                // Image storage details are copied onto the mark only when a text configuration
                // exists.
                if (!noTextConfig)
                {
                    signatureMark.ImageBlobStorageFolder = isAuthentication ? BlobStorageFolders.ProfileImage : BlobStorageFolders.SignatureImages;
                    signatureMark.ImageStorageId = isAuthentication ? authProfile.ImageStorageId : signatureImage.ImageStorageId;
                    signatureMark.ImageMimeType = signatureImageMimeType;
                }

                // A requested page beyond the document's page count is dropped, so the manual
                // position falls back to -1 (the last page) instead of pointing at a page that
                // does not exist.
                if (signatureMark.PageNumber.HasValue)
                {
                    var pageNumber = documentMarkService.GetPdfNumberOfPages(file);
                    if (pageNumber < signatureMark.PageNumber.Value)
                        signatureMark.PageNumber = null;
                }

                position = new PadesVisualManualPositioning
                {
                    MeasurementUnits = PadesMeasurementUnits.PdfPoints,
                    PageNumber = signatureMark.PageNumber ?? -1,
                    SignatureRectangle = new PadesVisualRectangle
                    {
                        Left = signatureMark.TopLeftX,
                        Top = signatureMark.TopLeftY,
                        Height = signatureMark.Height,
                        Width = signatureMark.Width
                    }
                };

                // Margin between the signature.
                var verticalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * signatureMark.Height / 100;
                var horizontalMargin = visualRepresentationConfig.Value.TextHorizontalMarginMultiplier * signatureMark.Width / 100;

                verticalTextPosition = new PadesVisualRectangle
                {
                    Left = horizontalMargin,
                    Right = horizontalMargin,
                    Top = alignTextOnTop ? verticalMargin : signatureMark.Height / 2,
                    Bottom = verticalMargin
                };
            }

            // set visual representation text
            var visualText = new StringBuilder();

            if (isAuthentication)
            {
                // Authentication stamps never show the signing date, and their text stays empty.
                visualRepresentationSettings.ShowSigningDate = false;
            }
            else
            {
                var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifier?.Type);
                var identifierLine = !string.IsNullOrEmpty(identifier?.Value) ? $"\n{identifierHandler.Name}: {identifierHandler.Format(identifier.Value, true)}" : String.Empty;

                // The heading differs between electronic and digital signatures; issuer and
                // company lines never appear on electronic ones.
                visualText.Append($"{signatureServiceLocalizer[isElectronic ? ElectronicallySignedResource : DigitallySignedResource]}:");

                var showCompanyInfo = visualRepresentationSettings.ShowCompanyInformation && !String.IsNullOrEmpty(companyName) && !String.IsNullOrEmpty(companyIdentifier);
                // Owner name and identifier are omitted only when company information will
                // actually be shown, so the stamp never ends up without either.
                var omitOwnerInfo = visualRepresentationSettings.OmitCompanyOwnerInformation && showCompanyInfo;

                if (isElectronic || !omitOwnerInfo)
                    visualText.Append($"\n{name}{identifierLine}");

                if (!isElectronic && visualRepresentationSettings.ShowIssuer && !String.IsNullOrEmpty(issuerName))
                {
                    visualText.Append($"\n{signatureServiceLocalizer["certificateIssuedBy"]} {issuerName}");
                }
                if (!isElectronic && showCompanyInfo)
                {
                    // With owner information omitted, the company line drops the "on behalf of"
                    // prefix.
                    string inBehalfInformation = visualRepresentationSettings.OmitCompanyOwnerInformation ? String.Empty : $"{signatureServiceLocalizer["certificateInBehalfOf"]} ";
                    visualText.Append($"\n{inBehalfInformation}{companyName}");
                    visualText.Append($"\n{identifierHandler.CompanyIdentifierName}: {identifierHandler.FormatCompanyIdentifier(companyIdentifier)}");
                }

                if (visualRepresentationSettings.ShowTitle && !String.IsNullOrEmpty(title))
                {
                    visualText.Append($"\n{title}");
                }
            }

            var text = new PadesVisualText()
            {
                CustomText = visualText.ToString(),
                FontSize = signatureMark?.FontSize ?? 7.0,
                IncludeSigningTime = visualRepresentationSettings.ShowSigningDate,
                Container = verticalTextPosition,
                SigningTimeOffset = userTimeZoneOffset.HasValue ? new TimeSpan(0, userTimeZoneOffset.Value, 0) : null
            };

            // A null ShowSignerInformation keeps the text; only an explicit false removes it.
            if (signatureImage?.ShowSignerInformation == false)
            {
                text = null;

                if (signatureMark != null)
                    signatureMark.HideSignerInformation = true;
            }

            // set visual representation
            var visualRepresentation = new PadesVisualRepresentation2
            {
                Image = new PadesVisualImage
                {
                    Content = imageContent,
                    HorizontalAlign = PadesHorizontalAlign.Center,
                    VerticalAlign = PadesVerticalAlign.Center
                },
                Position = position,
                Text = text
            };

            return visualRepresentation;
        }

        /// <summary>
        /// Image precedence: the subscription's default image, then an uploaded image, then the
        /// user's default. An upload is copied from the uploads folder to the signature images
        /// folder under the same id before it is read; the subscription image wins even when an
        /// upload is given, and the upload is then not copied.
        /// </summary>
        public async Task<(SignatureImage, byte[], string)> GetSignatureImageContentAsync(SignatureImage signatureImage, Guid? subscriptionId, SignatureImageUploadModel signatureImageUpload, User user)
        {
            //content from subscription
            var subscriptionSignatureImage = await subscriptionService.GetDefaultSignatureImageAsync(subscriptionId);
            if (subscriptionSignatureImage is not null)
                signatureImage = subscriptionSignatureImage;
            else if (signatureImageUpload is not null)
            {
                signatureImage = new SignatureImage
                {
                    ImageStorageId = signatureImageUpload.Id,
                    MimeType = signatureImageUpload.ContentType,
                    AlignTextOnMiddle = signatureImageUpload.AlignTextOnMiddle,
                    ShowSignerInformation = signatureImageUpload.ShowSignerInformation
                };

                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, signatureImageUpload.Id, BlobStorageFolders.SignatureImages, signatureImageUpload.Id);
            }

            signatureImage ??= await signatureImageService.GetDefaultSignatureImageAsync(user);
            var (imageContent, imageMimeType) = await signatureImageService.GetImageAsync(signatureImage);
            return (signatureImage, imageContent, imageMimeType);
        }

        public async Task<(Api.Signature.CompleteSignatureResponse, CompleteSignatureResponseDto)> CompleteSignatureAsync(CompleteSignatureDto dto)
        {
            // A missing callback argument is loaded through its token before completing.
            if (dto.CallbackArgument == null)
                dto.CallbackArgument = await getSignatureProcessDataAsync(dto.CallbackArgumentToken);

            // A null SignedFile passes a null stream rather than an empty one.
            return await CompleteSignatureAsync(dto.CallbackArgument, dto.Signature, dto.Document.MimeType, dto.Document.ForceCadesSignature, dto.Document.Subscription, dto.Document.SignatureType, dto.Document.SecurityContextId, dto.Document.TimestampEnabled, dto.SignedFile != null ? new MemoryStream(dto.SignedFile) : null);
        }
    }
}
