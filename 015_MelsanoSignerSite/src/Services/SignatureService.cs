/*
 * Runs the first step of a two-step signature and serves the second step. The first step picks
 * PAdES for PDFs, XAdES for XML types and CAdES for anything else, or CAdES for every file when
 * forced. It builds the hash the signer's key must sign and stores the signer state and callback
 * argument in blob storage under a random token. The completion overloads turn that token back
 * into the callback argument. Helpers choose the visual representation and signature image for
 * PDFs, and split out the CAdES signatures that belong to a participant being removed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Cades;
using Melsano.Pki.BrazilTrustServices;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api.Signature;
using Melsano.Commons.TrustArbitrator;
using Melsano.Signer.Api;
using Microsoft.AspNetCore.Http.Extensions;
using Melsano.Amplia.Client;
using System.Collections.Generic;
using Melsano.Amplia.Api;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes.Dto;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using System.Linq;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Melsano.Cloudhub.ClientCore;
using Melsano.Signer.Site.Business.CloudCertificates;
using Melsano.Signer.Site.Services.CloudSignatureSession;

namespace Melsano.Signer.Site.Services
{
    using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
    public partial class SignatureService
    {
        private readonly ElectronicSignatureModeService electronicSignatureModeService;
        private readonly SocialNameFormatter socialNameFormatter;
        private readonly IOptions<CloudhubOptions> cloudhubConfig;
        private readonly ICloudhubService cloudhubService;
        private readonly ILogger<CloudhubPrivateKey> cloudhubPrivateKeyLogger;
        private readonly DocumentRepository documentRepository;

        /// <summary>
        /// Policy for electronic (non-certificate) PAdES signatures, built by a call to GetBasic on
        /// each read. Each type in electronicSignatureIgnoredValidationTypes is set to Ignore
        /// twice: once for the signature and once for its timestamp validation spec, so a timestamp
        /// check cannot fail what the signature check allows.
        /// </summary>
        private PadesPolicySpec electronicPadesPolicySpec
        {
            get
            {
                var electronicPolicy = PadesPolicySpec.GetBasic(TrustArbitrators.PkiBrazil);
                electronicSignatureIgnoredValidationTypes.ForEach(t => electronicPolicy.SetFailureLevel(t, ValidationFailureLevels.Ignore));
                electronicSignatureIgnoredValidationTypes.ForEach(t => electronicPolicy.StamperSpecs.TimestampValidationSpec.SetFailureLevel(t, ValidationFailureLevels.Ignore));

                // accept untrusted root cert
                electronicPolicy.SetFailureLevel(ValidationItemTypes.CertificateChainRootNotTrusted, ValidationFailureLevels.Ignore);

                return electronicPolicy;
            }
        }

        /// <summary>
        /// Some options keep their IOptions wrapper, while timestamperConfig, signatureTypesConfig,
        /// appGeneralConfig and identifierScopeConfig are unwrapped here with .Value, so those four
        /// are read once at construction. AppGeneralConfig is injected twice and stored both
        /// wrapped (generalConfig) and unwrapped (appGeneralConfig).
        /// </summary>
        public SignatureService(
            ILogger<SignatureService> logger,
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
            ElectronicSignatureModeService electronicSignatureModeService,
            IdentifierHandlerProvider identifierHandlerProvider,
            SocialNameFormatter socialNameFormatter,
            IOptions<AppGeneralConfig> generalConfig,
            PkiMarkHelper pkiMarkHelper,
            IOptions<HealthDocumentConfig> healthDocumentConfig,
            SubscriptionService subscriptionService,
            FlowActionService flowActionService,
            SubscriptionRepository subscriptionRepository,
            IOptions<TrustServicesConfig> trustServicesConfig,
            ITrustServicesManager trustServicesManager,
            IOptions<CloudhubOptions> cloudhubConfig,
            ICloudhubService cloudhubService,
            ILogger<CloudhubPrivateKey> cloudhubPrivateKeyLogger,
            CloudSignatureSessionService cloudSignatureSessionService,
            ITrustArbitratorServiceFactory trustArbitratorServiceFactory,
            IOptions<SignatureTypesConfig> signatureTypesConfig,
            SecurityContextRepository securityContextRepository,
            FlowActionRepository flowActionRepository,
            DocumentRepository documentRepository,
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
            this.electronicSignatureModeService = electronicSignatureModeService;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.socialNameFormatter = socialNameFormatter;
            this.generalConfig = generalConfig;
            this.pkiMarkHelper = pkiMarkHelper;
            this.healthDocumentConfig = healthDocumentConfig;
            this.subscriptionService = subscriptionService;
            this.flowActionService = flowActionService;
            this.subscriptionRepository = subscriptionRepository;
            this.trustServicesConfig = trustServicesConfig;
            this.trustServicesManager = trustServicesManager;
            this.cloudhubConfig = cloudhubConfig;
            this.cloudhubService = cloudhubService;
            this.cloudhubPrivateKeyLogger = cloudhubPrivateKeyLogger;
            this.cloudSignatureSessionService = cloudSignatureSessionService;
            this.trustArbitratorServiceFactory = trustArbitratorServiceFactory;
            this.securityContextRepository = securityContextRepository;
            this.flowActionRepository = flowActionRepository;
            this.documentRepository = documentRepository;
            this.signatureTypesConfig = signatureTypesConfig.Value;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.identifierScopeConfig = identifierScopeConfig.Value;
        }

        /// <summary>
        /// Returns whether a PDF gets a visual representation, plus the page and reserved mark
        /// areas used for automatic positioning. The checks run in this order: subscription setting
        /// off, an explicit mark given, positioning disabled by the caller, then the positioning
        /// mode. Example: enabled subscription, null mark, not disabled, null flowAction gives the
        /// subscription's own mode with a null document override; if that mode is not Disabled, the
        /// result is (true, FootnotePage(null, null), null).
        /// </summary>
        private async Task<(bool shouldIncludeVisualRepresentation, int? sheetFirstPage, List<ReservedMarkArea> reservedMarks)> resolveVisualRepresentationAsync(
            DocumentMarkDto signatureMark,
            bool disableAutomaticSignaturePositioning = false,
            Guid? subscriptionId = null,
            FlowAction flowAction = null)
        {
            var visualRepresentationEnabled = await subscriptionService.GetVisualRepresentationEnabledAsync(subscriptionId);
            if (!visualRepresentationEnabled)
            {
                return (false, null, null);
            }

            // An explicit mark means the caller placed the signature, so no sheet page or reserved
            // areas are needed.
            if (signatureMark is not null)
            {
                return (true, null, null);
            }

            // StartSignatureAsync passes noChangesAfterSignature here, so a certified no-changes
            // signature without an explicit mark gets no automatic visual representation.
            if (disableAutomaticSignaturePositioning)
            {
                return (false, null, null);
            }

            AutomaticSignaturePositioningModes? markAutomaticSignaturePositioning = null;
            var sheetFirstPage = (int?)null;
            var sheetPageCount = (int?)null;

            // Selects document's mark settings override
            if (flowAction != null)
            {
                (markAutomaticSignaturePositioning, sheetFirstPage, sheetPageCount) = await documentRepository.SelectAutomaticSignaturePositioningAsync(flowAction.DocumentId);
            }

            // The document-level mode read above, still null without a flow action, is handed to
            // the subscription service together with the subscription id to pick the effective
            // mode.
            var automaticSignaturePositioning = await subscriptionService.GetAutomaticSignaturePositioningAsync(subscriptionId, markAutomaticSignaturePositioning);

            if (automaticSignaturePositioning == AutomaticSignaturePositioningModes.Disabled)
            {
                return (false, null, null);
            }

            // Reserved areas are looked up only for a flow action's document, so that automatic
            // placement can take them into account; without a flow action this stays null.
            var reservedMarks = flowAction != null
                ? await documentMarkService.GetReservedMarkAreasAsync(flowAction.DocumentId)
                : null;

            return (true, SignatureSheetService.FootnotePage(sheetFirstPage, sheetPageCount), reservedMarks);
        }

        /// <summary>
        /// Chooses the signature format from the MIME type and forceCadesSignature, then returns
        /// the token, the hash to sign and the digest OID. A policy validation failure comes back
        /// as Success = false with the validation results. Malformed and password-protected PDFs
        /// are turned into API errors, and any other exception propagates unchanged.
        /// </summary>
        public async Task<StartSignatureResponse> StartSignatureAsync(
            MemoryStream file,
            string mimeType,
            PKCertificate pkCert,
            User user,
            SignatureImage signatureImage,
            DocumentMarkDto signatureMark,
            SignatureCallbackArgument callbackArgument,
            bool isFirstSignature,
            int? userTimeZoneOffset,
            int? numberOfExtraPagesToNotarize = null,
            bool isAuthentication = false,
            Guid? attributeCertificateId = null,
            FlowAction flowAction = null,
            AuthenticationProfile authProfile = null,
            bool forceCadesSignature = false,
            bool noChangesAfterSignature = false,
            string title = null,
            Subscription subscription = null,
            NotaryTypes? notaryTypes = null,
            SignatureImageUploadModel signatureImageUpload = null,
            SignatureTypes signatureType = SignatureTypes.Unknown,
            Guid? securityContextId = null,
            bool? timestampEnabled = null)
        {
            // Resolved before the try block, so a failure here is not mapped by the catch clauses
            // below.
            var trustArbitrator = await getTrustArbitratorAsync(signatureType, securityContextId);

            StartSignatureResponseDto response;
            try
            {
                // forceCadesSignature sends PDFs and XML to the CAdES branch as well.
                if (!forceCadesSignature && mimeType == "application/pdf")
                {
                    // Uses the PKI Brazil Responsavel field when the certificate has it, otherwise
                    // the subject display name.
                    var certName = pkCert.PkiBrazil?.Responsavel ?? pkCert.SubjectDisplayName;

                    PadesVisualRepresentation2 visualRepresentation = null;
                    var (shouldIncludeVisualRepresentation, sheetFirstPage, reservedMarks) = await resolveVisualRepresentationAsync(
                        signatureMark,
                        disableAutomaticSignaturePositioning: noChangesAfterSignature,
                        subscription?.Id,
                        flowAction);
                    // When notaryTypes has a value, nothing is generated here and the PDF is
                    // signed with a null visual representation.
                    var shouldGenerateVisualRepresentationAutomatically = shouldIncludeVisualRepresentation && notaryTypes == null;

                    if (shouldGenerateVisualRepresentationAutomatically)
                    {
                        // A flow action's identifier type for this user wins; without one, the
                        // type is inferred from the certificate and the matching handler extracts
                        // identifier and company data.
                        var identifierType = flowAction?.GetIdentifierTypeForUser(user) ?? identifierHandlerProvider.InferTypeFromCertificate(pkCert);
                        var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifierType);
                        var (auxCompanyIdentifier, auxCompanyName) = identifierHandler.GetCompanyInfoFromPkCertificate(pkCert);
                        var identifier = new IdentifierDto(identifierHandler.GetIdentifierFromPkCertificate(pkCert), identifierType, false);
                        // With a flow action its title replaces the title parameter in the visual
                        // representation. The reason set on the signer below uses only
                        // flowAction?.Title, so a caller-given title never becomes the reason.
                        title = flowAction != null ? flowAction.Title : title;
                        visualRepresentation = await GetSignatureVisualRepresentationAsync(
                            file, signatureMark, certName, identifier, pkCert.IssuerDisplayName, signatureImage, userTimeZoneOffset, user, numberOfExtraPagesToNotarize, isElectronic: false, isAuthentication, title, authProfile, documentKey: callbackArgument.FastSignatureDocumentKey, companyName: auxCompanyName, companyIdentifier: auxCompanyIdentifier, subscriptionId: subscription?.Id, signatureImageUpload);
                    }

                    response = await startPadesSignatureAsync(file, pkCert, visualRepresentation, callbackArgument, attributeCertificateId, title: flowAction?.Title, noChangesAfterSignature, isElectronic: false, subscription, trustArbitrator, timestampEnabled);
                }
                else if (!forceCadesSignature && MimeTypes.Xml.Contains(mimeType))
                {
                    // XAdES options are stored per flow action; a null here makes the XML signer
                    // sign the whole document.
                    var xadesOptions = flowAction != null
                        ? await xadesOptionsRepository.SelectByFlowActionIdAsync(flowAction.Id)
                        : null;

                    response = await startXadesSignatureAsync(file, pkCert, callbackArgument, xadesOptions, subscription, trustArbitrator, timestampEnabled);
                }
                else
                {
                    // Only the CAdES branch reads IsFirstSignature, to choose between signing the
                    // content and co-signing an existing CMS; it is written into the callback
                    // argument before that argument is serialized.
                    callbackArgument.IsFirstSignature = isFirstSignature;
                    response = await startCadesSignatureAsync(file, pkCert, callbackArgument, subscription, trustArbitrator, timestampEnabled);
                }
            }
            catch (ValidationException vex)
            {
                // Validation failures are returned as data rather than thrown, so the caller can
                // show the per-item results.
                return new StartSignatureResponse
                {
                    Success = false,
                    ValidationResults = mc.ToModel(vex.ValidationResults)
                };
            }
            catch (Exception ex)
            {
                // Both the Melsano and iTextSharp exception types are mapped, plus the
                // append-mode-on-recovered-PDF case, so every malformed-PDF failure gives the same
                // API error code.
                if (ex is InvalidPdfException or iTextSharp.text.exceptions.InvalidPdfException || ex.IsAppendModeRequiresRecoveredPdfException())
                {
                    // The message is fixed, and the exception is attached as the log's exception
                    // argument.
                    logger.LogWarning(ex, $"Invalid PDF while starting a signature");
                    throw exception.Api(ErrorCodes.InvalidPdfWhileStartingSignature);
                }
                if (ex is PasswordProtectedPdfException or iTextSharp.text.pdf.BadPasswordException)
                {
                    throw exception.Api(ErrorCodes.PasswordProtectedPdf);
                }

                // A bare throw keeps the original stack trace for every exception not mapped
                // above.
                throw;
            }

            // DigestAlgorithm is exposed as its OID string rather than the algorithm object.
            return new StartSignatureResponse
            {
                Success = true,
                Token = response.Token,
                ToSignHash = response.ToSignHash,
                DigestAlgorithm = response.DigestAlgorithm.Oid
            };
        }

        /// <summary>
        /// Picks the image in this order: the upload, then the organization image, then the given
        /// signatureImage, then the user's default. The upload is only used when the organization
        /// has no image or lets signers customize it.
        /// </summary>
        public async Task<(SignatureImage signatureImage, byte[] signatureImageBytes, string signatureImageMimeType)> GetSignatureImageContentAsync(SignatureImage signatureImage, Guid? subscriptionId, SignatureImageUploadModel signatureImageUpload, User user)
        {
            // The organization image comes back as a tuple with an allowCustomization flag, which
            // governs whether an upload may override it.
            var orgImage = await subscriptionService.GetOrganizationSignatureImageAsync(subscriptionId);

            // Example: an upload with an organization image and allowCustomization false is
            // ignored and the organization image is used; the same upload with no organization
            // image, or with customization allowed, replaces both.
            var replaceImage = signatureImageUpload is not null && (orgImage.signatureImage == null || orgImage.allowCustomization);
            if (replaceImage)
            {
                signatureImage = new SignatureImage
                {
                    ImageStorageId = signatureImageUpload.Id,
                    MimeType = signatureImageUpload.ContentType,
                    AlignTextOnMiddle = signatureImageUpload.AlignTextOnMiddle,
                    ShowSignerInformation = signatureImageUpload.ShowSignerInformation
                };

                // The uploaded blob is copied under the same id into the signature images folder,
                // so the new SignatureImage's ImageStorageId resolves where GetImageAsync looks
                // images up.
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, signatureImageUpload.Id, BlobStorageFolders.SignatureImages, signatureImageUpload.Id);
            }
            else if (orgImage.signatureImage is not null)
            {
                signatureImage = orgImage.signatureImage;
            }

            // Reached only when there was no upload to use, no organization image and no
            // signatureImage argument; the user's default is then fetched.
            if (signatureImage == null)
            {
                signatureImage ??= await signatureImageService.GetDefaultSignatureImageAsync(user);
            }

            // The bytes and MIME type come from the storage of the finally chosen image, which is
            // also returned so the caller knows which one was used.
            var (signatureImageBytes, signatureImageMimeType) = await signatureImageService.GetImageAsync(signatureImage);
            return (signatureImage, signatureImageBytes, signatureImageMimeType);
        }

        public async Task<(CompleteSignatureResponse response, CompleteSignatureResponseDto dto)> CompleteSignatureAsync(CompleteSignatureDto dto)
        {
            // An argument already present on the DTO is kept; only when it is null is it restored
            // from the stored token.
            dto.CallbackArgument ??= await getSignatureProcessDataAsync(dto.CallbackArgumentToken);

            // SignedFile is wrapped in a MemoryStream only when given; a null byte array stays
            // null for the core overload.
            var (response, dto2) = await CompleteSignatureAsync(dto.CallbackArgument, dto.Signature, dto.Document.MimeType, dto.Document.ForceCadesSignature, dto.Document.Subscription, dto.Document.SignatureType, dto.Document.SecurityContextId, dto.Document.TimestampEnabled, dto.SignedFile != null ? new MemoryStream(dto.SignedFile) : null);
            return (response, dto2);
        }

        /// <summary>
        /// Token-based entry point: restores the callback argument saved by
        /// saveSignatureProcessAsync, then delegates with the same parameters.
        /// </summary>
        public async Task<(CompleteSignatureResponse response, CompleteSignatureResponseDto dto2)> CompleteSignatureAsync(
            string token,
            byte[] signature,
            string mimeType,
            bool forceCadesSignature = false,
            Subscription subscription = null,
            SignatureTypes signatureType = SignatureTypes.Unknown,
            Guid? securityContextId = null,
            bool? timestampEnabled = null,
            MemoryStream signedFile = null)
        {
            var callbackArgument = await getSignatureProcessDataAsync(token);
            return await CompleteSignatureAsync(callbackArgument, signature, mimeType, forceCadesSignature, subscription, signatureType, securityContextId, timestampEnabled, signedFile);
        }

        /// <summary>
        /// First step of a PAdES signature: prepares the PDF (visual representation, certification
        /// level) and returns the hash the signer's key must sign; the signer's transfer data and
        /// the callback argument are kept under the returned token for the second step.
        /// </summary>
        private async Task<StartSignatureResponseDto> startPadesSignatureAsync(MemoryStream file, PKCertificate pkCert, PadesVisualRepresentation2 visualRepresentation,
            SignatureCallbackArgument callbackArgument, Guid? attributeCertificateId, string title, bool noChangesAfterSignature, bool isElectronic,
            Subscription subscription, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            // Electronic signatures get the relaxed policy from electronicPadesPolicySpec; others
            // get the basic policy bound to the resolved trust arbitrator.
            var signer = new PadesSigner();
            signer.SetPdfToSign(file);
            signer.SetSigningCertificate(pkCert);
            signer.SetPolicy(isElectronic ? electronicPadesPolicySpec : PadesPolicySpec.GetBasic(trustArbitrator));
            if (visualRepresentation != null)
            {
                signer.SetVisualRepresentation(visualRepresentation);
            }
            if (!string.IsNullOrEmpty(title))
            {
                signer.SetReason(title);
            }
            // Certification level makes the PDF certified with no changes allowed after this
            // signature.
            if (noChangesAfterSignature)
            {
                signer.SetCertificationLevel(PadesCertificationLevel.CertifiedNoChangesAllowed);
            }
            // A null timestampEnabled falls back to the configured default, while an explicit
            // false turns timestamping off even when the configuration enables it.
            if (timestampEnabled ?? timestamperConfig.Enabled)
            {
                signer.SetTimestampRequester(timestampRequesterFactory.Create());
            }

            // The signer's own transfer data is stored as is, since the PDF state it needs for
            // completion is held in that transfer data.
            var toSignBytes = signer.GetToSignBytes(out var signatureAlgorithm, out var transferData);
            return await saveSignatureProcessAsync(callbackArgument, transferData, toSignBytes, signatureAlgorithm);
        }

        /// <summary>
        /// First step of a CAdES signature: a first signature signs the file's content, a later
        /// one co-signs the CMS passed in. The file, the bytes to sign and the certificate are kept
        /// as the transfer data, since the second step needs all three.
        /// </summary>
        private async Task<StartSignatureResponseDto> startCadesSignatureAsync(MemoryStream file, PKCertificate pkCert, SignatureCallbackArgument callbackArgument,
            Subscription subscription, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            // ToArray copies the whole stream regardless of its current position.
            var content = file.ToArray();
            var signer = createCadesSigner(content, callbackArgument.IsFirstSignature, pkCert, trustArbitrator, timestampEnabled);
            var toSignBytes = signer.GenerateToSignBytes(out var signatureAlgorithm);

            // The certificate is stored in encoded form alongside content and bytes to sign, since
            // the signer built here is not kept between steps.
            var transferData = new ContentTransferData { Content = content, ToSignBytes = toSignBytes, Certificate = pkCert.EncodedValue };
            return await saveSignatureProcessAsync(callbackArgument, transferData.Encode(), toSignBytes, signatureAlgorithm);
        }

        /// <summary>
        /// First step of a XAdES signature: the whole XML, or the element the flow action's XAdES
        /// options name, is signed. The XML is kept with the signer's transfer data.
        /// </summary>
        private async Task<StartSignatureResponseDto> startXadesSignatureAsync(MemoryStream file, PKCertificate pkCert, SignatureCallbackArgument callbackArgument,
            XadesOptions xadesOptions, Subscription subscription, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            var content = file.ToArray();
            // Only options of type XmlElement reach the signer; any other options, or none,
            // produce a full-document signer.
            var signer = createXmlSigner(content, xadesOptions?.SignatureType == XadesSignatureTypes.XmlElement ? xadesOptions : null, trustArbitrator, timestampEnabled);
            signer.SetSigningCertificate(pkCert);
            // The signer is given the certificate before the hash is generated, since the hash
            // depends on it.
            var toSignHash = signer.GenerateToSignHash(out var signatureAlgorithm, out var signerTransferData);

            var transferData = new ContentTransferData
            {
                Content = content,
                SignerTransferData = signerTransferData,
                ElementIdentifierType = xadesOptions?.SignatureType == XadesSignatureTypes.XmlElement ? xadesOptions.ElementToSignIdentifierType : null,
                ElementIdentifier = xadesOptions?.SignatureType == XadesSignatureTypes.XmlElement ? xadesOptions.ElementToSignIdentifier : null,
            };
            // saveSignatureProcessAsync hashes whatever bytes it receives, so the ToSignHash it
            // computes from this hash is overwritten below.
            var response = await saveSignatureProcessAsync(callbackArgument, transferData.Encode(), toSignHash, signatureAlgorithm);
            // The XML signer gives the hash itself.
            response.ToSignHash = toSignHash;
            return response;
        }

        /// <summary>
        /// First signature: the raw content is the data to sign. Later signature: the content is
        /// taken as an existing CMS to co-sign. Policy is CAdES-BES bound to the given trust
        /// arbitrator; timestamping follows the same null-means-config rule as PAdES.
        /// </summary>
        private CadesSigner createCadesSigner(byte[] content, bool isFirstSignature, PKCertificate pkCert, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            var signer = new CadesSigner();
            if (isFirstSignature)
            {
                signer.SetDataToSign(content);
            }
            else
            {
                signer.SetSignatureToCoSign(content);
            }
            signer.SetSigningCertificate(pkCert);
            signer.SetPolicy(CadesPolicySpec.GetCadesBes(trustArbitrator));
            if (timestampEnabled ?? timestamperConfig.Enabled)
            {
                signer.SetTimestampRequester(timestampRequesterFactory.Create());
            }
            return signer;
        }

        private Melsano.Pki.Xml.XmlSigner createXmlSigner(byte[] content, XadesOptions elementOptions, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
            => createXmlSigner(content, elementOptions?.ElementToSignIdentifierType, elementOptions?.ElementToSignIdentifier, trustArbitrator, timestampEnabled);

        /// <summary>
        /// A null identifierType selects FullXmlSigner. Otherwise Id selects the element by id, and
        /// every other identifier type is treated as an XPath expression.
        /// </summary>
        private Melsano.Pki.Xml.XmlSigner createXmlSigner(byte[] content, XadesElementIdentifierTypes? identifierType, string identifier, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            Melsano.Pki.Xml.XmlSigner signer;
            if (identifierType is null)
            {
                signer = new Melsano.Pki.Xml.FullXmlSigner();
            }
            else
            {
                var elementSigner = new Melsano.Pki.Xml.XmlElementSigner();
                if (identifierType == XadesElementIdentifierTypes.Id)
                {
                    elementSigner.SetToSignElementId(identifier);
                }
                else
                {
                    elementSigner.SetToSignElementXPath(identifier, null);
                }
                signer = elementSigner;
            }
            signer.SetXml(content);
            signer.SetPolicy(Melsano.Pki.Xml.XmlPolicySpec.GetXadesBasic(trustArbitrator, true));
            if (timestampEnabled ?? timestamperConfig.Enabled)
            {
                signer.SetTimestampRequester(timestampRequesterFactory.Create());
            }
            return signer;
        }

        /// <summary>
        /// Transfer data of the CAdES and XAdES signatures, whose second step needs the file again.
        /// </summary>
        private class ContentTransferData
        {
            /// <summary>
            /// The original file bytes, needed again in the second step for CAdES and XAdES.
            /// </summary>
            public byte[] Content { get; set; }
            public byte[] ToSignBytes { get; set; }
            public byte[] Certificate { get; set; }
            public byte[] SignerTransferData { get; set; }
            /// <summary>
            /// Null for CAdES and for full-document XAdES; set only for element XAdES, together
            /// with ElementIdentifier.
            /// </summary>
            public XadesElementIdentifierTypes? ElementIdentifierType { get; set; }
            public string ElementIdentifier { get; set; }

            /// <summary>
            /// Serialized as UTF-8 JSON with Newtonsoft, which writes the byte array properties as
            /// base64 strings; Decode reverses this.
            /// </summary>
            public byte[] Encode() => System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(this));

            public static ContentTransferData Decode(byte[] bytes) => Newtonsoft.Json.JsonConvert.DeserializeObject<ContentTransferData>(System.Text.Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Keeps the transfer data (BlobStorageFolders.TransferDatas) and the callback argument
        /// under a new token (BlobStorageFolders.SignatureProcessTokens); both are deleted by
        /// DeleteSignatureProcessJob once the signature is completed.
        /// </summary>
        private async Task<StartSignatureResponseDto> saveSignatureProcessAsync(SignatureCallbackArgument callbackArgument, byte[] transferData, byte[] toSignBytes, SignatureAlgorithm signatureAlgorithm)
        {
            // A fresh id is written onto the callback argument before that argument is serialized
            // below, so the stored argument carries the key of its own transfer data.
            callbackArgument.TransferDataStorageId = Guid.NewGuid().ToString();
            await blobStorage.PutAsync(BlobStorageFolders.TransferDatas, callbackArgument.TransferDataStorageId, transferData);

            // A second independent GUID is the public token; the transfer data id is reachable
            // only through the stored callback argument.
            var token = Guid.NewGuid().ToString();
            await blobStorage.PutAsync(BlobStorageFolders.SignatureProcessTokens, token,
                System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(callbackArgument)));

            return new StartSignatureResponseDto
            {
                Token = token,
                ToSignHash = signatureAlgorithm.DigestAlgorithm.ComputeHash(toSignBytes),
                DigestAlgorithm = signatureAlgorithm.DigestAlgorithm,
            };
        }

        /// <summary>
        /// The argument a two-step signature was started with, stored as JSON under its token
        /// (a token that was never issued or whose process was deleted fails in the blob store).
        /// </summary>
        private async Task<SignatureCallbackArgument> getSignatureProcessDataAsync(string token)
        {
            // Reads back the JSON written by saveSignatureProcessAsync under the same folder and
            // token.
            var content = await blobStorage.GetAsync(BlobStorageFolders.SignatureProcessTokens, token);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SignatureCallbackArgument>(System.Text.Encoding.UTF8.GetString(content));
        }

        /// <summary>
        /// Keeps the split CAdES signatures that do not belong to the participant of the request.
        /// Newest signature first: without RemoveAll only the latest matching signature is dropped.
        /// </summary>
        public Task<List<CadesSignature>> RemoveCadesSignaturesAsync(Melsano.Signer.Api.Documents.RemoveParticipantSignatureRequest request, IEnumerable<FlowAction> flowActions, Dictionary<CadesSignerInfo, byte[]> signatures)
        {
            var kept = new List<CadesSignature>();
            var removed = false;
            // Signatures sorted by SigningTime, newest first. Example: three signatures by the
            // matching participant and RemoveAll false: the newest is skipped, the other two are
            // reopened and kept. With RemoveAll true all three are dropped, while non-matching
            // signatures are always kept.
            foreach (var (signerInfo, content) in signatures.OrderByDescending(s => s.Key.SigningTime))
            {
                // The RemoveAll/removed check is evaluated before MatchUserByInfo, so once one
                // signature is dropped without RemoveAll, the matcher is no longer called.
                if ((request.RemoveAll || !removed) && flowActionService.MatchUserByInfo(signerInfo.SigningCertificate, request))
                {
                    removed = true;
                    continue;
                }
                kept.Add(CadesSignature.Open(content));
            }
            // Everything runs synchronously; the result is wrapped with Task.FromResult to fit the
            // async signature.
            return Task.FromResult(kept);
        }
    }
}
