using Melsano.Amplia.Api;
using Melsano.Commons.BlobStorage;
using Melsano.Datavalid.Api.Verify.ClientFacing;
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.AdvancedElectronicSignatures;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Document;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Folder;
using Melsano.Signer.Api.File;
using Melsano.Signer.Api.Message;
using Melsano.Signer.Api.Requirement;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.User;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.Document;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Dto.Requirement;
using Melsano.Signer.Site.Classes.Dto.Signature;
using Melsano.Signer.Site.Classes.Dto.User;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Constants;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Authenticator;
using Melsano.Signer.Site.Services.LocalProxyWeb;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        private readonly ModelConverter mc;
        private readonly BusinessService business;
        private readonly ExceptionBuilder exception;
        private readonly CertificateRepository certificateRepository;
        private readonly SubscriptionService subscriptionService;
        private readonly FlowActionService flowActionService;
        private readonly CertificateService certificateService;
        private readonly SignatureService signatureService;
        private readonly FlowActionRepository flowActionRepository;
        private readonly ElectronicSignatureCertificateService electronicSignatureCertificateService;
        private readonly ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService;
        private readonly HsmConfig hsmConfig;
        private readonly AuthenticatorService authenticatorService;
        private readonly DocumentMarkService documentMarkService;
        private readonly IOptions<VisualRepresentationConfig> visualRepresentationConfig;
        private readonly SelfieImageService selfieImageService;
        private readonly DatavalidValidationService datavalidValidationService;
        private readonly ISignatureEvidencesVersionService signatureEvidencesVersionService;
        private readonly ElectronicSignatureAuthenticationRepository electronicSignatureAuthenticationRepository;
        private readonly FileValidatorService fileValidatorService;
        private readonly IdentifierScopeConfig identifierScopeConfig;
        /// <summary>
        /// Throws the error that matches the mark type when a required mark has not been placed.
        /// Returns quietly in every other case.
        /// </summary>
        private async Task checkIfMarkHasBeenPositionedAsync(bool hasNoMarkPositioned, string mimeType, bool forceCadesSignature = false, DocumentMarkType type = DocumentMarkType.Signature,
            SignatureInitialsModes signatureInitialsMode = SignatureInitialsModes.NoInitials, Guid? subscriptionId = null, NotaryTypes? notaryTypes = null, SignatureTypes signatureType = SignatureTypes.Advanced)
        {
            bool hasMarkConfig;
            ErrorCodes errorCode;
            switch (type)
            {
                case DocumentMarkType.Initials:
                    // Initials are required only when the initials mode is ViaApi. Signature marks
                    // are required for Simple signatures, or whenever the configuration demands
                    // positioning.
                    hasMarkConfig = signatureInitialsMode == SignatureInitialsModes.ViaApi;
                    errorCode = ErrorCodes.DocumentMarkInitialsPositionsMissing;
                    break;
                default:
                    hasMarkConfig = signatureType == SignatureTypes.Simple || visualRepresentationConfig.Value.SignaturePositioningRequired;
                    errorCode = ErrorCodes.DocumentMarkSignaturePositionsMissing;
                    break;
            }
            
            // A missing position blocks signing only for PDFs not forced to CAdES. Other files and
            // CAdES envelopes carry no visual mark to place.
            bool isValidPositionRequired = hasMarkConfig && hasNoMarkPositioned &&
                mimeType == "application/pdf" && !forceCadesSignature;

            // The subscription lookup runs only after the cheaper checks pass, and notarized
            // documents never raise this error.
            if (isValidPositionRequired &&
                (await subscriptionService.GetVisualRepresentationEnabledAsync(subscriptionId)) &&
                notaryTypes == null)
            {
                throw exception.Api(errorCode);
            }
        }

        /// <summary>
        /// Batch signing takes evidence from the caller instead of fresh codes, so when SMS or
        /// WhatsApp is required the phone in that evidence must match the action's phone, or the
        /// user's own phone when the action sets none.
        /// </summary>
        public async Task BatchElectronicSignatureAsync(Document doc, User user, FlowAction flowAction, int? userTimeZoneOffset, SignatureEvidencesModel evidences, bool disableNotifications, bool? disablePendingActionNotifications = null)
        {
            var signatureData = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);
            if (signatureData.RequireSms || signatureData.RequireWhatsapp)
            {
                var userActionPhone = flowActionService.GetActionPhoneWithUserId(flowAction, user.Id) ?? user.Phone;
                // Both numbers are stripped of formatting characters before comparing, so "+55
                // (11) 9999-0000" and "+551199990000" count as equal.
                if (evidences.AuthenticatedPhoneNumber.RemovePhoneFormatCharacters() != userActionPhone.RemovePhoneFormatCharacters())
                {
                    throw exception.Api(ErrorCodes.BatchSignatureInvalidPhoneNumber);
                }
            }
            // Batch signing passes no positions, initials or images, so marks come only from what
            // is already stored on the document.
            await electronicSignatureAsync(doc, user, flowAction, null, null, null, userTimeZoneOffset, evidences, disableNotifications, disablePendingActionNotifications);
        }

        private async Task electronicSignatureAsync(Document doc, User user, FlowAction flowAction, List<DocumentMarkPositionModel> signaturePositions,
            List<DocumentMarkPositionModel> signatureInitialsPositions, ImageUploadModel initialsImage, int? userTimeZoneOffset, SignatureEvidencesModel evidences, bool disableNotifications,
            bool? disablePendingActionNotifications = null, SignatureImageUploadModel signatureImage = null)
        {
            CompletedDocumentSignatureDto completedSignature = null;
            string certThumbprint = null;
            List<DocumentMarkDto> marksToBeStamped = null;

            // Advanced signatures sign the file with the shared electronic-signature certificate.
            // Simple signatures only stamp marks, so they leave no thumbprint and no completed
            // signature.
            if (doc.SignatureType != SignatureTypes.Simple)
            {
                var eSignatureCertificate = await electronicSignatureCertificateService.GetCertificateAsync();
                
                completedSignature = await SignDocWithCertificateAsync(doc, flowAction.Id, signaturePositions,
                    signatureInitialsPositions, eSignatureCertificate, user, userTimeZoneOffset, true, null, initialsImage, 
                    false, signatureImage);

                // The SHA-256 thumbprint is kept in Base64 so the evidence record shows which
                // certificate signed.
                certThumbprint = Convert.ToBase64String(eSignatureCertificate.Certificate.ThumbprintSHA256);
            }
            else
            {
                marksToBeStamped = await createSimpleSignatureMarksAsync(doc, flowAction, signaturePositions,
                    signatureInitialsPositions, user, initialsImage, signatureImage);
            }

            await business.AddEventAsync(EventTypes.DocumentElectronicallySigned, doc, user, $"Document electronically signed by {user.Name} (UserId: {user.Id}, ActionId: {flowAction.Id})");

            await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user, certThumbprint, evidences, disableNotifications, disablePendingActionNotifications, marksToBeStamped);
        }

        /// <summary>
        /// Validates every factor the action requires and builds the evidence record. Used codes
        /// are deleted only at the end, so a later failure leaves earlier codes valid and lets the
        /// user retry.
        /// </summary>
        private async Task<SignatureEvidencesModel> validateElectronicSignatureAndGenerateEvidencesAsync(FlowAction flowAction, User user, BaseElectronicSignatureRequest request,
            string ipAddress, FlowActionTicketDto ticket, Document doc)
        {
            if (!string.IsNullOrEmpty(request.Evidences?.SelfieImage?.MimeType))
            {
                fileValidatorService.EnsureValidImage("Evidences.SelfieImage.MimeType", request.Evidences.SelfieImage.MimeType);
            }

            // Health documents cannot be signed electronically at all. The check comes before any
            // code is used up.
            if (doc.Type.IsHealthType())
            {
                throw exception.Api(ErrorCodes.ElectronicSignatureNotAllowedForHealthDocument);
            }

            var evidences = await GenerateEvidencesAsync(request.Evidences, ipAddress, ticket, user, flowAction);

            var signatureData = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);

            var codesToDelete = new List<ElectronicSignatureAuthenticationCode>();

            if (signatureData.RequireEmail)
            {
                // The email code is skipped when the ticket or account already proved the email
                // address or the application.
                if (!evidences.AuthenticationTypes.Any(t => t == AuthenticationTypes.Email ||
                    t == AuthenticationTypes.AccountVerification || t == AuthenticationTypes.Application))
                {
                    var code = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, flowAction, request.EmailCode, RecipientType.Normal);

                    evidences.AuthenticationTypes.Add(AuthenticationTypes.Email);
                    evidences.AuthenticatedEmail = code.EmailAddress;

                    codesToDelete.Add(code);
                }
            }

            // A ticket that already authenticated the phone over the same channel skips the code.
            // SMS and WhatsApp both write AuthenticatedPhoneNumber, so when both are required the
            // WhatsApp number is the one kept.
            if (signatureData.RequireSms && !evidences.AuthenticationTypes.Contains(AuthenticationTypes.Sms))
            {
                // This call passes no recipient type, unlike the email and WhatsApp calls.
                var code = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, flowAction, request.SmsCode);

                evidences.AuthenticationTypes.Add(AuthenticationTypes.Sms);
                evidences.AuthenticatedPhoneNumber = code.PhoneNumber;

                codesToDelete.Add(code);
            }

            if (signatureData.RequireWhatsapp && !evidences.AuthenticationTypes.Contains(AuthenticationTypes.Whatsapp))
            {
                var code = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, flowAction, request.WhatsappCode, RecipientType.Whatsapp);

                evidences.AuthenticationTypes.Add(AuthenticationTypes.Whatsapp);
                evidences.AuthenticatedPhoneNumber = code.PhoneNumber;

                codesToDelete.Add(code);
            }

            // The authenticator code is never stored, so there is nothing to add to codesToDelete.
            if (signatureData.RequireAuthenticatorApp)
            {
                await authenticatorService.ValidateAuthenticatorCodeAsync(request.OtpCode, user.AuthenticatorSecret);

                evidences.AuthenticationTypes.Add(AuthenticationTypes.Authenticator);
            }

            // Liveness may replace the client selfie. It must run before the selfie and Datavalid
            // steps so they use the checked image.
            var selfieImage = request.Evidences?.SelfieImage;
            if (signatureData.RequireLiveness)
            {
                selfieImage = await electronicSignatureAuthenticationService.ValidateLivenessAuthenticationAsync(
                    request, evidences, doc, user, flowAction);
            }
            if (signatureData.RequireSelfie)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Biometrics);
                evidences.AuthenticatedSelfie = await selfieImageService.CreateAsync(selfieImage);
            }

            if (signatureData.RequireIdScan)
            {
                // The selfie flag is passed on so the ID scan can take into account that a selfie
                // was also collected.
                await electronicSignatureAuthenticationService.ValidadeIdScanAuthenticationAsync(request, evidences, doc, user, flowAction, null, signatureData.RequireSelfie);
            }

            if (signatureData.RequireDatavalid)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Datavalid);
                // When both selfie and Datavalid are required, this overwrites AuthenticatedSelfie
                // with a model that carries the Datavalid response.
                var (selfieModel, selfieContent) = await selfieImageService.CreateAndGetContentAsync(selfieImage);
                
                selfieModel.ValidationResponse = await datavalidValidationService.ValidateSelfieAsync(
                    selfieContent,
                    user,
                    doc,
                    flowAction.Id);

                evidences.AuthenticatedSelfie = selfieModel;
                evidences.AuthenticatedCpf = user.Identifier;
            }

            if (signatureData.RequirePix)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Pix);
                var (pixAuthentication, evidencePix) = await electronicSignatureAuthenticationService.ValidatePixAuthenticationAsync(flowAction, user);

                evidences.AuthenticatedPix = evidencePix;
                evidences.AuthenticatedCpf = user.Identifier;

                // The instant-payment authentication is deleted once it has been used, so it
                // cannot back a second signature.
                electronicSignatureAuthenticationRepository.DeletePixAuthentication(pixAuthentication);
            }

            codesToDelete.ForEach(c => electronicSignatureAuthenticationRepository.DeleteCode(c));

            return evidences;
        }

        /// <summary>
        /// Builds the base evidence. With no ticket, the caller is a logged-in account. A ticket
        /// proves at most one channel, checked in order: email, then application, then phone.
        /// </summary>
        public async Task<SignatureEvidencesModel> GenerateEvidencesAsync(SignatureEvidencesFromClientModel clientEvidences, string ipAddress, FlowActionTicketDto ticket = null, User user = null, FlowAction flowAction = null)
        {
            var evidences = new SignatureEvidencesModel
            {
                Version = signatureEvidencesVersionService.GetVersion(),
                Geolocation = clientEvidences?.Geolocation,
                IpAddress = ipAddress
            };

            // Geolocation is validated after it has been copied, so a rejected request still
            // throws before any evidence is returned.
            electronicSignatureCertificateService.ValidateGeolocationProvided(clientEvidences);

            if (ticket == null)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.AccountVerification);
                evidences.AccountVerifiedEmail = business.UserAgent().EmailAddress;
            }
            else if (ticket.RecipientEmail != null)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Email);
                evidences.AuthenticatedEmail = ticket.RecipientEmail;
            }
            else if (ticket.RequesterApplicationId.HasValue)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Application);

                var application = await business.GetApplicationAsync(ticket.RequesterApplicationId.Value);

                evidences.AuthenticatedApplication = new AuthenticatedApplicationModel
                {
                    Id = application.Id,
                    Name = application.Name
                };
            }
            else if (ticket.RecipientPhone != null)
            {
                // A phone ticket without an authentication type adds no factor, so the SMS or
                // WhatsApp code is still required later.
                if (ticket.PhoneAuthenticationType != null)
                {
                    evidences.AuthenticationTypes.Add(ticket.PhoneAuthenticationType == TicketPhoneAuthenticationType.SMS ? AuthenticationTypes.Sms : AuthenticationTypes.Whatsapp);
                    evidences.AuthenticatedPhoneNumber = ticket.RecipientPhone;
                }
            }

            if (user != null)
            {
                evidences.UserName = user.Name;
                if (identifierScopeConfig.EnableMultipleIdentifiersPerUser && flowAction != null)
                {
                    // When a user has several identifiers, the one matching the action's type is
                    // used. If none matches, the default identifier is used and IdentifierType
                    // stays null.
                    var actionIdentifier = user.Identifiers?.FirstOrDefault(id => id.Type == flowAction.IdentifierType)?.Value;
                    evidences.UserIdentifier = actionIdentifier ?? user.Identifier;
                    evidences.IdentifierType = string.IsNullOrEmpty(actionIdentifier) ? null : flowAction.IdentifierType;
                }
                else if (!string.IsNullOrEmpty(user.Identifier))
                {
                    evidences.UserIdentifier = user.Identifier;
                }
            }

            return evidences;
        }

        /// <summary>
        /// Signs with a key held in the HSM. Validation failures come back as a response with
        /// Success false rather than as an exception, while other errors still throw.
        /// </summary>
        public async Task<HsmSignatureResponse> HsmSignatureAsync(Document doc, HsmSignatureRequest request)
        {
            if (hsmConfig.Enabled == false)
            {
                throw exception.Api(ErrorCodes.HsmIsDisabled);
            }

            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId);

            if (flowAction == null)
            {
                throw exception.Api(ErrorCodes.NoFlowActionForDocument);
            }

            // Positions are normalized before the placement check, so the check sees their final
            // form.
            normalizeSignaturePositions(request, doc.SignatureType);
            await checkIfMarksHaveBeenPositionedAsync(request, doc, flowAction, false);

            var user = business.UserAgent();
            // The lookup is scoped to the current user, so only that user's certificates can be
            // chosen.
            var certificateUser = await certificateRepository.SelectByIdUserAsync(request.CertificateId, user);
            var certificate = certificateUser.Certificate;

            if (string.IsNullOrEmpty(certificate.HsmKeyId))
            {
                throw exception.Api(ErrorCodes.CertificateIsNotHsmCertificate);
            }

            var certContent = await certificateService.GetHsmCertificateContentAsync(certificate);
            var pkCert = CertificateUtilities.DecodePKCertificateExternal(certContent, exception);

            // Start checks run before the private key is opened with the PIN.
            ValidateStartSignature(doc, flowAction, pkCert, user);

            var certWithKey = new PKCertificateWithKey(pkCert, certificateService.GetHsmPrivateKey(certificate, request.HsmPin));

            try
            {
                var completedSignature = await SignDocWithCertificateAsync(doc, request.FlowActionId, request.SignaturePositions,
                    request.SignatureInitialsPositions, certWithKey, user, request.UserTimeZoneOffset,
                    signatureImage: certificateUser.SignatureImage, initialsImage: request.InitialsImage, useInfoFromCertificateInMark: true, signatureImageUpload: request.SignatureImage);

                // The usage count goes up only after signing succeeds.
                await certificateService.IncrementCertificateUseAsync(certificate.Id);

                business.AddEvent(EventTypes.DocumentElectronicallySigned, doc, $"Document signed using certificate in HSM (ActionId: {flowAction.Id})");

                await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user, null, null, request.DisableNotifications);

                return new HsmSignatureResponse { ValidationResults = null, Success = true };
            }
            catch (ValidationException ex)
            {
                return new HsmSignatureResponse { ValidationResults = mc.ToModel(ex.ValidationResults), Success = false };
            }
        }

        /// <summary>
        /// Signs the current document content. On the first signature of a non-CAdES PDF the marks
        /// are written into the file before signing, because content added after that would break
        /// the signature.
        /// </summary>
        public async Task<CompletedDocumentSignatureDto> SignDocWithCertificateAsync(Document doc, Guid? flowActionId, List<DocumentMarkPositionModel> signaturePositions, List<DocumentMarkPositionModel> signatureInitialsPositions,
            PKCertificateWithKey certificate, User user, int? userTimeZoneOffset, bool isElectronic = false, SignatureImage signatureImage = null, ImageUploadModel initialsImage = null,
            bool useInfoFromCertificateInMark = false, SignatureImageUploadModel signatureImageUpload = null)
        {
            DocumentMarkDto signatureMark = null;

            // isFirstSignature decides whether the file may still be edited. Every later signature
            // must leave earlier bytes unchanged.
            var (file, isFirstSignature) = await getDocumentFileStreamAsync(doc);

            var noChangesAfterSignature = false;

            FlowAction flowAction = null;

            var marksToBeStamped = new List<DocumentMarkDto>();

            if (flowActionId.HasValue)
            {
                flowAction = await flowActionRepository.SelectByIdAsync(flowActionId.Value, false, false);
                marksToBeStamped = await updateMarksToBeStampedAsync(doc, flowAction, user, signaturePositions, signatureInitialsPositions,
                    null, initialsImage, signatureImageUpload);

                var visualRepresentationEnabled = await subscriptionService.GetVisualRepresentationEnabledAsync(doc.SubscriptionId);

                // Only one signature mark is drawn by the signer itself, and only when visual
                // representation is on and the document is not notarized.
                if (visualRepresentationEnabled && doc.NotaryType == null)
                {
                    signatureMark = marksToBeStamped.FirstOrDefault(m => m.Type == DocumentMarkType.Signature);
                }

                if (isFirstSignature && doc.ForceCadesSignature == false && doc.MimeType == "application/pdf")
                {
                    file = await signatureService.EditFileBeforeFirstSignatureAsync(doc, file, marksToBeStamped, certificate.Certificate);
                }

                noChangesAfterSignature = this.noChangesAfterSignature(doc, flowAction);
            }
            else if (isFirstSignature && doc.ForceCadesSignature == false && doc.MimeType == "application/pdf")
            {
                marksToBeStamped = doc.DocumentMarks
                    .FindAll(m => !m.IsStampedOnCMS)
                    .ConvertAll(dm => new DocumentMarkDto(dm));

                file = await documentMarkService.StampAllMarksAsync(file, marksToBeStamped, doc.Id, doc.FlowActions);
            }

            var completedSignature = await signatureService.SignFileWithCertificateAsync(file, doc.MimeType, isFirstSignature, signatureMark,
                certificate, user, userTimeZoneOffset, isElectronic, signatureImage, doc.NumberOfExtraPagesToNotarize,
                doc.Id, flowActionId, flowAction?.Title, forceCadesSignature: doc.ForceCadesSignature,
                noChangesAfterSignature: noChangesAfterSignature, useInfoFromCertificateInMark: useInfoFromCertificateInMark, subscription: doc.Subscription,
                notaryTypes: doc.NotaryType, signatureImageUpload: signatureImageUpload, signatureType: doc.SignatureType, securityContextId: doc.SecurityContextId, timestampEnabled: doc.TimestampEnabled);

            // The changed marks go back to the caller so their stamped state can be stored.
            return new CompletedDocumentSignatureDto(completedSignature)
            {
                ChangedMarks = marksToBeStamped
            };
        }
    }
}
