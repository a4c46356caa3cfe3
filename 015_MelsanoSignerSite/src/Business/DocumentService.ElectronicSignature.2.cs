/*
 * Electronically signs a document on behalf of a flow action's user, and builds the evidence
 * record attached to that signature. BatchElectronicSignatureAsync checks the phone number and
 * then delegates to electronicSignatureAsync. That method either signs with the certificate from
 * electronicSignatureCertificateService or, for simple signatures, only prepares marks to stamp.
 * It then records an event and finishes through completeDocumentSignatureAsync. HsmSignatureAsync
 * checks configuration, the action and the certificate, then follows the same sign, event and
 * complete order using a user certificate whose key is held in an HSM.
 * checkIfMarkHasBeenPositionedAsync rejects a request that lacks required mark positions.
 */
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
        /// <summary>
        /// Throws the mark-type-specific API error when a PDF that needs visible marks arrives with
        /// none positioned. Initials only count as configured when the initials mode is ViaApi.
        /// Signature marks count as configured for every Simple signature, and otherwise only when
        /// SignaturePositioningRequired is set.
        /// </summary>
        private async Task checkIfMarkHasBeenPositionedAsync(bool hasNoMarkPositioned, string mimeType, bool forceCadesSignature = false, DocumentMarkType type = DocumentMarkType.Signature,
            SignatureInitialsModes signatureInitialsMode = SignatureInitialsModes.NoInitials, Guid? subscriptionId = null, NotaryTypes? notaryTypes = null, SignatureTypes signatureType = SignatureTypes.Advanced)
        {
            bool hasMarkConfig;
            ErrorCodes errorCode;
            switch (type)
            {
                case DocumentMarkType.Initials:
                    hasMarkConfig = signatureInitialsMode == SignatureInitialsModes.ViaApi;
                    errorCode = ErrorCodes.DocumentMarkInitialsPositionsMissing;
                    break;
                default:
                    hasMarkConfig = signatureType == SignatureTypes.Simple || visualRepresentationConfig.Value.SignaturePositioningRequired;
                    errorCode = ErrorCodes.DocumentMarkSignaturePositionsMissing;
                    break;
            }
            
            // Positions are demanded only for PDFs that are not forced into CAdES. A non-PDF or a
            // forced CAdES signature never fails here, whatever the configuration.
            bool isValidPositionRequired = hasMarkConfig && hasNoMarkPositioned &&
                mimeType == "application/pdf" && !forceCadesSignature;

            // Because && short-circuits, the subscription lookup runs only when positions are
            // actually required. A non-null notaryTypes suppresses the error even when visual
            // representation is enabled.
            if (isValidPositionRequired &&
                (await subscriptionService.GetVisualRepresentationEnabledAsync(subscriptionId)) &&
                notaryTypes == null)
            {
                throw exception.Api(errorCode);
            }
        }

        public async Task BatchElectronicSignatureAsync(Document doc, User user, FlowAction flowAction, int? userTimeZoneOffset, SignatureEvidencesModel evidences, bool disableNotifications, bool? disablePendingActionNotifications = null)
        {
            // The returned data says whether the action demanded SMS or WhatsApp authentication,
            // which is what makes the phone check below necessary.
            var signatureData = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);
            if (signatureData.RequireSms || signatureData.RequireWhatsapp)
            {
                // The phone registered on the action for this user takes precedence, and the
                // user's own phone is the fallback.
                var userActionPhone = flowActionService.GetActionPhoneWithUserId(flowAction, user.Id) ?? user.Phone;
                // Both numbers pass through the same formatting removal, so only differences in
                // the remaining characters raise BatchSignatureInvalidPhoneNumber.
                if (evidences.AuthenticatedPhoneNumber.RemovePhoneFormatCharacters() != userActionPhone.RemovePhoneFormatCharacters())
                {
                    throw exception.Api(ErrorCodes.BatchSignatureInvalidPhoneNumber);
                }
            }
            // Batch signing passes no signature or initials positions and no initials image.
            await electronicSignatureAsync(doc, user, flowAction, null, null, null, userTimeZoneOffset, evidences, disableNotifications, disablePendingActionNotifications);
        }

        private async Task electronicSignatureAsync(Document doc, User user, FlowAction flowAction, List<DocumentMarkPositionModel> signaturePositions,
            List<DocumentMarkPositionModel> signatureInitialsPositions, ImageUploadModel initialsImage, int? userTimeZoneOffset, SignatureEvidencesModel evidences, bool disableNotifications,
            bool? disablePendingActionNotifications = null, SignatureImageUploadModel signatureImage = null)
        {
            // These stay null for simple signatures, and completeDocumentSignatureAsync receives
            // them as null in that case.
            CompletedDocumentSignatureDto completedSignature = null;
            string certThumbprint = null;
            List<DocumentMarkDto> marksToBeStamped = null;

            // Only non-simple signature types are signed with the platform's electronic-signature
            // certificate. The SHA-256 thumbprint of that certificate is kept in Base64 for
            // completion.
            if (doc.SignatureType != SignatureTypes.Simple)
            {
                var eSignatureCertificate = await electronicSignatureCertificateService.GetCertificateAsync();
                
                completedSignature = await SignDocWithCertificateAsync(doc, flowAction.Id, signaturePositions,
                    signatureInitialsPositions, eSignatureCertificate, user, userTimeZoneOffset, true, null, initialsImage, 
                    false, signatureImage);

                certThumbprint = Convert.ToBase64String(eSignatureCertificate.Certificate.ThumbprintSHA256);
            }
            else
            {
                // Simple signatures involve no cryptographic signing; the marks returned here are
                // passed on to be stamped at completion.
                marksToBeStamped = await createSimpleSignatureMarksAsync(doc, flowAction, signaturePositions,
                    signatureInitialsPositions, user, initialsImage, signatureImage);
            }

            // The signing event is recorded before completion runs.
            await business.AddEventAsync(EventTypes.DocumentElectronicallySigned, doc, user, $"Document electronically signed by {user.Name} (UserId: {user.Id}, ActionId: {flowAction.Id})");

            await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user, certThumbprint, evidences, disableNotifications, disablePendingActionNotifications, marksToBeStamped);
        }

        /// <summary>
        /// Builds the evidence record for a signature from the client-supplied geolocation, the
        /// caller's IP and the way the signer was authenticated. Only the first matching ticket
        /// branch adds an authentication type.
        /// </summary>
        public async Task<SignatureEvidencesModel> GenerateEvidencesAsync(SignatureEvidencesFromClientModel clientEvidences, string ipAddress, FlowActionTicketDto ticket = null, User user = null, FlowAction flowAction = null)
        {
            var evidences = new SignatureEvidencesModel
            {
                Version = signatureEvidencesVersionService.GetVersion(),
                Geolocation = clientEvidences?.Geolocation,
                IpAddress = ipAddress
            };

            // Called even when clientEvidences is null, so any geolocation requirement is enforced
            // by that service.
            electronicSignatureCertificateService.ValidateGeolocationProvided(clientEvidences);

            // Without a ticket, the signer is taken to be the logged-in account, and its email is
            // recorded.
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
                // A phone-only ticket with no PhoneAuthenticationType adds no authentication type
                // and no phone number.
                if (ticket.PhoneAuthenticationType != null)
                {
                    // Any value other than SMS is recorded as WhatsApp.
                    evidences.AuthenticationTypes.Add(ticket.PhoneAuthenticationType == TicketPhoneAuthenticationType.SMS ? AuthenticationTypes.Sms : AuthenticationTypes.Whatsapp);
                    evidences.AuthenticatedPhoneNumber = ticket.RecipientPhone;
                }
            }

            if (user != null)
            {
                evidences.UserName = user.Name;
                // For example, if the action asks for an identifier type the user does not hold,
                // UserIdentifier falls back to user.Identifier and IdentifierType stays null.
                // IdentifierType is set only when a non-empty identifier of the action's type was
                // found.
                if (identifierScopeConfig.EnableMultipleIdentifiersPerUser && flowAction != null)
                {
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
        /// Signs with a user certificate whose private key lives in an HSM, unlocked by the PIN in
        /// the request. Validation failures come back as an unsuccessful response instead of an
        /// exception.
        /// </summary>
        public async Task<HsmSignatureResponse> HsmSignatureAsync(Document doc, HsmSignatureRequest request)
        {
            if (hsmConfig.Enabled == false)
            {
                throw exception.Api(ErrorCodes.HsmIsDisabled);
            }

            // The flow action must belong to this document; an id from another document yields
            // NoFlowActionForDocument.
            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId);

            if (flowAction == null)
            {
                throw exception.Api(ErrorCodes.NoFlowActionForDocument);
            }

            // Positions are normalized for the document's signature type before the positioning
            // check inspects them.
            normalizeSignaturePositions(request, doc.SignatureType);
            await checkIfMarksHaveBeenPositionedAsync(request, doc, flowAction, false);

            var user = business.UserAgent();
            // The certificate is looked up through the current user, and its stored signature
            // image is reused for the mark.
            var certificateUser = await certificateRepository.SelectByIdUserAsync(request.CertificateId, user);
            var certificate = certificateUser.Certificate;

            if (string.IsNullOrEmpty(certificate.HsmKeyId))
            {
                throw exception.Api(ErrorCodes.CertificateIsNotHsmCertificate);
            }

            var certContent = await certificateService.GetHsmCertificateContentAsync(certificate);
            var pkCert = CertificateUtilities.DecodePKCertificateExternal(certContent, exception);

            // The start of the signature is validated before the HSM key is requested with the
            // PIN.
            ValidateStartSignature(doc, flowAction, pkCert, user);

            var certWithKey = new PKCertificateWithKey(pkCert, certificateService.GetHsmPrivateKey(certificate, request.HsmPin));

            try
            {
                var completedSignature = await SignDocWithCertificateAsync(doc, request.FlowActionId, request.SignaturePositions,
                    request.SignatureInitialsPositions, certWithKey, user, request.UserTimeZoneOffset,
                    signatureImage: certificateUser.SignatureImage, initialsImage: request.InitialsImage, useInfoFromCertificateInMark: true, signatureImageUpload: request.SignatureImage);

                // The certificate use count is incremented only after signing has returned without
                // throwing.
                await certificateService.IncrementCertificateUseAsync(certificate.Id);

                business.AddEvent(EventTypes.DocumentElectronicallySigned, doc, $"Document signed using certificate in HSM (ActionId: {flowAction.Id})");

                // HSM signing passes no certificate thumbprint and no evidences to completion,
                // unlike the electronic path.
                await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user, null, null, request.DisableNotifications);

                return new HsmSignatureResponse { ValidationResults = null, Success = true };
            }
            catch (ValidationException ex)
            {
                return new HsmSignatureResponse { ValidationResults = mc.ToModel(ex.ValidationResults), Success = false };
            }
        }
    }
}
