/*
 * Builds the PAdES visual stamp (image, placement and text) that a PDF signature shows. The image
 * comes either from an authentication profile rendered by the helper or from the user's signature
 * image. Placement comes either from configured A4 sizes with automatic positioning near the end
 * of the document, or from a caller-supplied DocumentMarkDto in PDF points. The text is assembled
 * from localized resources and the visual-representation settings.
 * shouldSetVisualRepresentationAsync decides whether a stamp should be built at all, and the
 * builder updates the passed mark in place with alignment, image and visibility flags.
 */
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


        /// <summary>
        /// Each read builds a new CAdES-BES policy with no trust arbitrator and lowers each
        /// validation type in electronicSignatureIgnoredValidationTypes to a warning, so changes to
        /// one returned instance never carry over to the next read.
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
        /// True only when the subscription has visual representation enabled and either an explicit
        /// mark exists or automatic positioning is allowed by both config and caller; e.g. enabled,
        /// no mark, config allows it but the caller passes true gives false.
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

        /// <summary>
        /// Returns the stamp for the signing library and, when signatureMark is given, also updates
        /// that mark in place with alignment, image storage, page and hide-info values.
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
            // Stays empty when the authentication profile has no stored company image.
            var signatureImageMimeType = "";
            var visualRepresentationSettings = await settingService.GetVisualRepresentationSettingsAsync();

            // set image
            byte[] imageContent;
            if (isAuthentication)
            {
                // Authentication needs both a profile and a document key; either missing throws
                // before any image is fetched.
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

                // The authentication image is composed from the signer name, identifier value,
                // profile and document key, plus the company image when one was loaded.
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

            // With no text configuration (authentication, or no signature image) text always
            // aligns to the top; otherwise it aligns to the top unless the image asks for middle
            // alignment.
            var noTextConfig = isAuthentication || signatureImage == null;
            var alignTextOnTop = noTextConfig || !signatureImage.AlignTextOnMiddle;

            // set size, position, container and orientation
            PadesSize signatureImageSize;
            PadesVisualPositioning position;
            PadesVisualRectangle verticalTextPosition;
            if (signatureMark == null)
            {
                // Automatic placement uses configured centimetre sizes for an A4 page, with
                // separate dimensions for authentication stamps.
                signatureImageSize = isAuthentication
                    ? new PadesSize(visualRepresentationConfig.Value.AuthenticationSignatureWidthCentimetersOnA4, visualRepresentationConfig.Value.AuthenticationSignatureHeightCentimetersOnA4)
                    : new PadesSize(visualRepresentationConfig.Value.SignatureWidthCentimetersOnA4, visualRepresentationConfig.Value.SignatureHeightCentimetersOnA4);

                // Negative page numbers count from the end: no extra pages gives -1 (last page);
                // with 2 extra notarization pages it gives -3, the page before those two. The
                // container is a 3.33 cm band 1 cm in from the left, right and bottom edges.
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

                // Margins are a percentage of the stamp size: a multiplier of 10 on a 2 cm high
                // stamp gives 0.2 cm.
                var verticalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * signatureImageSize.Height / 100;
                // For middle-aligned text the top inset is half the configured signature height,
                // so text starts in the lower half of the stamp.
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
                // The caller's mark is changed here, not copied.
                signatureMark.AlignTextOnTop = alignTextOnTop;
                signatureMark.IsReadyToBeStamped = true;
                signatureMark.IsStampedOnCMS = true;

                // Image storage details are copied onto the mark only when a signature image
                // exists and this is not an authentication stamp.
                if (!noTextConfig)
                {
                    signatureMark.ImageBlobStorageFolder = isAuthentication ? BlobStorageFolders.ProfileImage : BlobStorageFolders.SignatureImages;
                    signatureMark.ImageStorageId = isAuthentication ? authProfile.ImageStorageId : signatureImage.ImageStorageId;
                    signatureMark.ImageMimeType = signatureImageMimeType;
                }

                // A requested page beyond the PDF's page count is cleared; e.g. page 5 on a 3-page
                // PDF becomes null, which below maps to -1, the last page.
                if (signatureMark.PageNumber.HasValue)
                {
                    var pageNumber = documentMarkService.GetPdfNumberOfPages(file);
                    if (pageNumber < signatureMark.PageNumber.Value)
                        signatureMark.PageNumber = null;
                }

                // Manual placement uses the mark's top-left corner and size directly, in PDF
                // points.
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
                // Same percentage margins as the automatic path, taken from the mark's size;
                // middle-aligned text starts at half the mark height.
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
                // Authentication stamps carry no signing date and no custom text, so visualText
                // stays empty.
                visualRepresentationSettings.ShowSigningDate = false;
            }
            else
            {
                // The handler is chosen by identifier type; the identifier line is added only for
                // a non-empty value, formatted by that handler and prefixed by a newline.
                var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifier?.Type);
                var identifierLine = !string.IsNullOrEmpty(identifier?.Value) ? $"\n{identifierHandler.Name}: {identifierHandler.Format(identifier.Value, true)}" : String.Empty;

                // The first line is the localized "signed by" label followed by a colon.
                visualText.Append($"{signatureServiceLocalizer[isElectronic ? ElectronicallySignedResource : DigitallySignedResource]}:");

                // Company details need the setting plus both a company name and identifier; owner
                // details can be omitted only when company details are actually shown.
                var showCompanyInfo = visualRepresentationSettings.ShowCompanyInformation && !String.IsNullOrEmpty(companyName) && !String.IsNullOrEmpty(companyIdentifier);
                var omitOwnerInfo = visualRepresentationSettings.OmitCompanyOwnerInformation && showCompanyInfo;

                // Electronic signatures always show the signer name; digital ones drop it when the
                // owner is omitted in favour of the company.
                if (isElectronic || !omitOwnerInfo)
                    visualText.Append($"\n{name}{identifierLine}");

                // The issuer line appears only for digital signatures with the setting on and a
                // known issuer.
                if (!isElectronic && visualRepresentationSettings.ShowIssuer && !String.IsNullOrEmpty(issuerName))
                {
                    visualText.Append($"\n{signatureServiceLocalizer["certificateIssuedBy"]} {issuerName}");
                }
                if (!isElectronic && showCompanyInfo)
                {
                    // When the owner line is omitted, the company name stands alone without the
                    // "on behalf of" prefix.
                    string inBehalfInformation = visualRepresentationSettings.OmitCompanyOwnerInformation ? String.Empty : $"{signatureServiceLocalizer["certificateInBehalfOf"]} ";
                    visualText.Append($"\n{inBehalfInformation}{companyName}");
                    visualText.Append($"\n{identifierHandler.CompanyIdentifierName}: {identifierHandler.FormatCompanyIdentifier(companyIdentifier)}");
                }

                // The title line applies to both electronic and digital signatures.
                if (visualRepresentationSettings.ShowTitle && !String.IsNullOrEmpty(title))
                {
                    visualText.Append($"\n{title}");
                }
            }

            // Font size defaults to 7 points without a mark; the offset is in minutes, so 180
            // becomes a three-hour TimeSpan, and a missing offset leaves it null.
            var text = new PadesVisualText()
            {
                CustomText = visualText.ToString(),
                FontSize = signatureMark?.FontSize ?? 7.0,
                IncludeSigningTime = visualRepresentationSettings.ShowSigningDate,
                Container = verticalTextPosition,
                SigningTimeOffset = userTimeZoneOffset.HasValue ? new TimeSpan(0, userTimeZoneOffset.Value, 0) : null
            };

            // Only an explicit false hides the text; a missing image keeps it. The mark records
            // the choice.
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

            // The image is centred both ways inside the position's rectangle, and Text may be null
            // when signer information is hidden.
            return visualRepresentation;
        }
    }
}
