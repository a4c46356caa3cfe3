using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Cloudhub.Api;
using Melsano.Datavalid.Client;
using Melsano.Datavalid.Api;
using Melsano.Pki;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Authenticator;
using Melsano.PgccService;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.DataProtection;
using System.IO.Compression;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Document = Melsano.Signer.Site.Entities.Document;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        private async Task<SignatureEvidencesModel> validateElectronicSignatureAndGenerateEvidencesAsync(FlowAction flowAction, User user, BaseElectronicSignatureRequest request, string ipAddress, FlowActionDto.FlowActionTicketDto ticket, Document doc)
        {
            // The selfie MIME type is validated only when one was sent.
            if (!string.IsNullOrEmpty(request.Evidences?.SelfieImage?.MimeType))
            {
                fileValidatorService.EnsureValidImage($"{nameof(request.Evidences)}.{nameof(request.Evidences.SelfieImage)}.{nameof(request.Evidences.SelfieImage.MimeType)}", request.Evidences.SelfieImage.MimeType);
            }

            // Health documents are rejected before any evidence is generated or any code is
            // checked.
            if (doc.Type.IsHealthType())
            {
                throw exception.Api(ErrorCodes.E0156_ElectronicSignatureNotAllowedForHealthDocument);
            }

            // The policy is applied before GenerateEvidencesAsync copies the client evidences, so
            // its effect is part of the generated evidences.
            business.ApplyElectronicSignatureGeolocationPolicy(request.Evidences);

            var evidences = await GetSignatureEvidencesModelAsync(request.Evidences, ipAddress, ticket, user, flowAction);

            var signatureData = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);

            evidences.Consent = await clickwrapConsentService.ResolveAndValidateAsync(doc, user, ticket != null, ClickwrapSigningPath.Electronic, request.Consent);
            var codesToDelete = new List<ElectronicSignatureAuthenticationCode>();
            if (signatureData.RequireEmail)
            {
                // The code check is skipped when the evidences already hold any of these three
                // e-mail types. AuthenticatedEmail is then left as it came.
                if (!evidences.AuthenticationTypes.Any(t => t == AuthenticationTypes.EmailCode || t == AuthenticationTypes.EmailToken || t == AuthenticationTypes.EmailEcodeVerificationToken))
                {
                    var emailCode = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, flowAction, request.EmailCode, RecipientType.Email);

                    evidences.AuthenticationTypes.Add(AuthenticationTypes.EmailCode);
                    evidences.AuthenticatedEmail = emailCode.EmailAddress;

                    codesToDelete.Add(emailCode);
                }
            }

            if (signatureData.RequireSms && !evidences.AuthenticationTypes.Contains(AuthenticationTypes.SmsCode))
            {
                var smsCode = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, flowAction, request.SmsCode, RecipientType.Sms);

                evidences.AuthenticationTypes.Add(AuthenticationTypes.SmsCode);
                evidences.AuthenticatedPhoneNumber = smsCode.PhoneNumber;

                codesToDelete.Add(smsCode);
            }

            if (signatureData.RequireWhatsapp && !evidences.AuthenticationTypes.Contains(AuthenticationTypes.WhatsappCode))
            {
                var whatsappCode = await electronicSignatureAuthenticationService.ValidateCodeAsync(user.Id, flowAction, request.WhatsappCode, RecipientType.Whatsapp);

                evidences.AuthenticationTypes.Add(AuthenticationTypes.WhatsappCode);
                // If SMS and WhatsApp are both required, the WhatsApp number overwrites the SMS
                // number here.
                evidences.AuthenticatedPhoneNumber = whatsappCode.PhoneNumber;

                codesToDelete.Add(whatsappCode);
            }

            if (signatureData.RequireAuthenticatorApp)
            {
                // The OTP type is added without checking for an existing entry.
                await authenticatorService.ValidateAuthenticatorCodeAsync(request.OtpCode, user.AuthenticatorSecret);

                evidences.AuthenticationTypes.Add(AuthenticationTypes.OneTimePassword);
            }

            // Liveness may replace the selfie image sent by the client. It must run before the
            // selfie and Datavalid steps so that both use the image liveness returned.
            var selfieImage = request.Evidences?.SelfieImage;
            if (signatureData.RequireLiveness)
            {
                selfieImage = await electronicSignatureAuthenticationService.ValidateLivenessAuthenticationAsync(request, evidences, doc, user, flowAction, null);
            }

            if (signatureData.RequireSelfie)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Selfie);
                evidences.AuthenticatedSelfie = await selfieImageService.CreateAsync(selfieImage);
            }

            if (signatureData.RequireIdScan)
            {
                // The selfie flag is passed on so the ID scan knows whether a selfie was also
                // required.
                await electronicSignatureAuthenticationService.ValidadeIdScanAuthenticationAsync(request, evidences, doc, user, flowAction, null, signatureData.RequireSelfie);
            }

            if (signatureData.RequireDatavalid)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Datavalid);

                // This creates a second selfie model from the same image and overwrites
                // AuthenticatedSelfie. When both RequireSelfie and RequireDatavalid are set, the
                // stored selfie is the one carrying the Datavalid response.
                var (selfieModel, selfieContent) = await selfieImageService.CreateAndGetContentAsync(selfieImage);
                selfieModel.ValidationResponse = await datavalidValidationService.ValidateSelfieAsync(selfieContent, user, doc, flowAction.Id);

                evidences.AuthenticatedSelfie = selfieModel;
                evidences.AuthenticatedCpf = user.Identifier;
            }

            if (signatureData.RequirePix)
            {
                evidences.AuthenticationTypes.Add(AuthenticationTypes.Pix);
                var (pixAuthentication, evidencePix) = await electronicSignatureAuthenticationService.ValidatePixAuthenticationAsync(flowAction, user);
                evidences.AuthenticatedPix = evidencePix;
                // This sets the same CPF as the Datavalid step, so requiring both gives a
                // consistent value.
                evidences.AuthenticatedCpf = user.Identifier;

                // Pix is the last check, so its authentication is deleted only after every other
                // requirement has passed.
                electronicSignatureAuthenticationRepository.DeletePixAuthentication(pixAuthentication);
            }

            // Used codes are deleted only here, after every other requirement has passed. If a
            // later check throws, the e-mail, SMS and WhatsApp codes survive, so the signer can
            // retry with the same codes.
            codesToDelete.ForEach(c => electronicSignatureAuthenticationRepository.DeleteCode(c));

            return evidences;
        }

#if OTHER_EVIDENCES // evidences of another version (external payment tickets: ExternalPaymentTicket, evidence Latitude/Longitude/Ip/PhoneNumber/Email where the site's model keeps IpAddress/Geolocation); the site builds its evidences with GetSignatureEvidencesModelAsync (DocumentService.21), which the electronic signature calls
        public async Task<SignatureEvidencesModel> GenerateEvidencesAsync(SignatureEvidencesFromClientModel clientEvidences, string ipAddress, FlowActionDto.FlowActionTicket ticket = null, User user = null, FlowAction flowAction = null)
        {
            var evidencesModel = new SignatureEvidencesModel(clientEvidences);

            // External payment tickets take identity from the external account, even when a user
            // is also given.
            if (ticket is ExternalPaymentTicket externalTicket)
            {
                var externalUserAccount = externalTicket.UserAccount;
                evidencesModel.UserName = externalUserAccount.Name;
                evidencesModel.UserIdentifier = externalUserAccount.Identifier;
                evidencesModel.PhoneNumber = externalUserAccount.PhoneNumber;
                evidencesModel.Email = externalUserAccount.EmailAddress;
                evidencesModel.IdentifierType = externalUserAccount.IdentifierType;
                if (socialNameFormatter.IsEnabled)
                {
                    evidencesModel.UserSocialName = externalUserAccount.SocialName;
                }
            }
            else if (user != null)
            {
                await setSignerIdentificationAsync(evidencesModel, user, flowAction);
                evidencesModel.PhoneNumber = user.PhoneNumber;
                evidencesModel.Email = user.EmailAddress;
            }

            if (ticket != null)
            {
                // For external payment tickets, location comes from the client evidences. For
                // other tickets it comes from the ticket.
                evidencesModel.Latitude = ticket is ExternalPaymentTicket ? clientEvidences.Latitude : ticket.Latitude;
                evidencesModel.Longitude = ticket is ExternalPaymentTicket ? clientEvidences.Longitude : ticket.Longitude;
                // The ticket (or client) IP fills in only when the caller passed no ipAddress.
                if (string.IsNullOrEmpty(ipAddress))
                {
                    evidencesModel.Ip = ticket is ExternalPaymentTicket ? clientEvidences.Ip : ticket.Ip;
                }
            }

            if (!string.IsNullOrEmpty(ipAddress))
            {
                evidencesModel.Ip = ipAddress;
            }

            return evidencesModel;
        }
#endif

        private async Task setSignerIdentificationAsync(SignatureEvidencesModel evidences, User user, FlowAction flowAction)
        {
            evidences.UserName = user.Name;
            // Both values are cleared first, so the early return and the paths without an
            // identifier leave the signer row without identifier data.
            evidences.UserIdentifier = null;
            evidences.IdentifierType = null;
            if (socialNameFormatter.IsEnabled)
            {
                evidences.UserSocialName = user.SocialName;
            }

            if (identifierScopeConfig.EnableMultipleIdentifiersPerUser && flowAction != null)
            {
                // The admin explicitly chose "Não informar" for this signer at this
                // template position: keep the signer block fully omitted (no legacy
                // fallback). Blank identifier + null IdentifierType cause the template
                // to skip both IdentifierType and Identifier in its signer row.
                if (flowAction.IsIdentifierNotInformedForUser(user))
                {
                    return;
                }

                await userRepository.EnsureIdentifiersAreLoadedAsync(user);
                var identifier = user.Identifiers
                    .FirstOrDefault(id => id.Type == flowAction.IdentifierType)?.Value;
                // If the user has no identifier of the action's type, the legacy identifier is
                // used but IdentifierType stays null. For example, with no match and
                // user.Identifier set, the row shows that value with no type.
                evidences.UserIdentifier = identifier ?? user.Identifier;
                evidences.IdentifierType = string.IsNullOrEmpty(identifier) ? null : flowAction.IdentifierType;
            }
            else if (!string.IsNullOrEmpty(user.Identifier))
            {
                // Without multiple identifiers per user, IdentifierType is always left null.
                evidences.UserIdentifier = user.Identifier;
            }
        }

        public async Task<HsmSignatureResponse> HsmSignatureAsync(Document doc, HsmSignatureRequest request, string ipAddress)
        {
            if (!hsmConfig.Enabled)
                throw exception.Api(ErrorCodes.E0091_HsmSignatureDisabled);

            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId);
            if (flowAction == null)
                throw exception.Api(ErrorCodes.E0054_InvalidFlowActionData);

            // Position and mark checks run before the certificate is loaded, so a request rejected
            // here never touches the HSM key.
            await RejectSignerPositionsIfBlockedAsync(doc, request.SignaturePositions, request.SignatureInitialsPositions);

            await checkIfMarksHaveBeenPositionedAsync(request, doc, flowAction, false);

            var user = business.UserAgent();
            var certificateUser = await certificateRepository.SelectByIdUserAsync(request.CertificateId, user);
            var certificate = certificateUser.Certificate;

            if (string.IsNullOrEmpty(certificate.HsmKeyId))
                throw exception.Api(ErrorCodes.E0090_CertificateIsNotHsm);

            byte[] hsmCertContent = await certificateService.GetHsmCertificateContentAsync(certificate);
            var pkCert = CertificateUtilities.DecodePKCertificateExternal(hsmCertContent, exception);

            ValidateStartSignature(doc, flowAction, pkCert, user);

            // Evidences are built before signing with no ticket. Location and IP therefore come
            // only from the request and ipAddress.
            var evidences = await GetSignatureEvidencesModelAsync(request.Evidences, ipAddress, null, user, flowAction);

            // Create the certificate with key for the signature and use it
            var signerCert = new PKCertificateWithKey(pkCert, certificateService.GetHsmPrivateKey(certificate, request.HsmPin));
            // Only ValidationException becomes a failed response. Any other exception propagates.
            try
            {
                var completedSignature = await SignDocWithCertificateAsync(doc, request.FlowActionId, request.SignaturePositions, request.SignatureInitialsPositions, signerCert, user, request.UserTimeZoneOffset, signatureImage: certificateUser.SignatureImage, initialsImage: request.InitialsImage, useInfoFromCertificateInMark: true, signatureImageUpload: request.SignatureImage);
                // The use counter is incremented only after a successful signature.
                await certificateService.IncrementCertificateUseAsync(certificate.Id);

                business.AddEvent(EventTypes.DocumentSigned, doc, $"Document signed using certificate in HSM (ActionId: {flowAction.Id})");

                await completeDocumentSignatureAsync(doc, flowAction, completedSignature, user, Convert.ToBase64String(pkCert.ThumbprintSHA256), evidences: evidences, disableNotifications: request.DisableNotifications);

                return new HsmSignatureResponse() { ValidationResults = null, Success = true };
            }
            catch (ValidationException ex)
            {
                return new HsmSignatureResponse() { ValidationResults = mc.ToModel(ex.ValidationResults), Success = false };
            }
        }

        /// <summary>
        /// Signs a document with a certificate.
        /// </summary>
        /// <param name="signatureImageUpload">Transient image for visual signature marks</param>
        public async Task<CompletedDocumentSignatureDto> SignDocWithCertificateAsync(Document doc, Guid? flowActionId, List<DocumentMarkPositionModel> signaturePositions, List<DocumentMarkPositionModel> signatureInitialsPositions, PKCertificateWithKey certificate, User user, int? userTimeZoneOffset, bool isElectronic = false, SignatureImage signatureImage = null, ImageUploadModel initialsImage = null, bool useInfoFromCertificateInMark = false, SignatureImageUploadModel signatureImageUpload = null)
        {
            DocumentMarkDto signatureMark = null;
            // Decide the file to sign

            var (file, isFirstSignature) = await getDocumentFileStreamAsync(doc);
            // This stays false when there is no flow action.
            var noChangesAfterSignature = false;

            FlowAction flowAction = null;
            List<DocumentMarkDto> marksToBeStamped = new List<DocumentMarkDto>();
            if (flowActionId.HasValue)
            {
                flowAction = await flowActionRepository.SelectByIdAsync(flowActionId.Value);
                marksToBeStamped = await updateMarksToBeStampedAsync(doc, flowAction, user, signaturePositions, signatureInitialsPositions, null, initialsImage, signatureImageUpload);
                var visualRepresentationEnabled = await subscriptionService.GetVisualRepresentationEnabledAsync(doc.SubscriptionId);
                // Notary documents never get a visual signature mark, even when the subscription
                // enables it.
                if (visualRepresentationEnabled && doc.NotaryType == null)
                {
                    signatureMark = marksToBeStamped.FirstOrDefault(m => m.Type == DocumentMarkType.Signature);
                }

                // The sheet is appended and the marks are edited only on the first signature of a
                // PDF that is not forced to CAdES. Later signatures sign the stored file
                // unchanged, so that earlier signatures stay valid.
                if (isFirstSignature && !doc.ForceCadesSignature && doc.MimeType == "application/pdf")
                {
                    file = signatureSheetService.AppendTo(file, doc);
                    file = await signatureService.EditFileBeforeFirstSignatureAsync(doc, file, marksToBeStamped, certificate.Certificate); // Second step, use alias only after the first signatures
                }

#if NO_CHANGES_AFTER_SIGNATURE // the rule telling a certifying (no changes allowed) signature is written nowhere and no model member holds it: the signature stays uncertified as without a flow action
                noChangesAfterSignature = this.noChangesAfterSignature(doc, flowAction);
#endif
            }
            else if (isFirstSignature && !doc.ForceCadesSignature && doc.MimeType == "application/pdf")
            {
                // Second step, first signature, signer is document sender and flowAction is null (marks will use aliases)
                marksToBeStamped = doc.DocumentMarks.FindAll(m => !m.IsStampedOnCMS).ConvertAll(dm => new DocumentMarkDto(dm));
                file = signatureSheetService.AppendTo(file, doc);
                file = await documentMarkService.StampAllMarksAsync(file, marksToBeStamped, doc.Id, doc.FlowActions, doc.SubscriptionId);
            }
            // Sign

            var completedSignature = await signatureService.SignFileWithCertificateAsync(
                file: file,
                mimeType: doc.MimeType,
                isFirstSignature: isFirstSignature,
                signatureMark: signatureMark,
                certificate: certificate,
                user: user,
                userTimeZoneOffset: userTimeZoneOffset,
                isElectronic: isElectronic,
                signatureImage: signatureImage,
                numberOfExtraPagesToNotarize: doc.NumberOfExtraPagesToNotarize,
                docId: doc.Id,
                flowActionId: flowActionId,
                flowActionTitle: flowAction?.Title,
                forceCadesSignature: doc.ForceCadesSignature,
                noChangesAfterSignature: noChangesAfterSignature,
                useInfoFromCertificateInMark: useInfoFromCertificateInMark,
                subscription: doc.Subscription,
                notaryType: doc.NotaryType,
                signatureImageUpload: signatureImageUpload,
                signatureType: doc.SignatureType,
                securityContextId: doc.SecurityContextId,
                timestampEnabled: doc.TimestampEnabled);

            // ChangedMarks lets the caller persist the marks that were stamped or updated.
            return new CompletedDocumentSignatureDto(completedSignature) { ChangedMarks = marksToBeStamped };
        }

        private async Task<List<DocumentMarkDto>> createSimpleSignatureMarksAsync(Document doc, FlowAction flowAction, List<DocumentMarkPositionModel> signaturePositions, List<DocumentMarkPositionModel> signatureInitialsPositions, User user, ImageUploadModel initialsImage, SignatureImageUploadModel signatureImageUpload)
        {
            var marksToBeStamped = new List<DocumentMarkDto>();
            // Non-PDF and forced-CAdES documents get an empty list.
            if (!doc.ForceCadesSignature && doc.MimeType == "application/pdf")
            {
                marksToBeStamped = await updateMarksToBeStampedAsync(doc, flowAction, user, signaturePositions, signatureInitialsPositions, null, initialsImage, signatureImageUpload);
                var visualRepresentationEnabled = await subscriptionService.GetVisualRepresentationEnabledAsync(doc.SubscriptionId);
                if (visualRepresentationEnabled)
                {
                    // Only signature marks of this flow action receive the image settings. Marks
                    // of other actions are returned unchanged.
                    var signatureMarks = marksToBeStamped.Where(m => m.Type == DocumentMarkType.Signature && m.FlowActionId == flowAction.Id);
                    var (signatureImage, imageContent, mimeType) = await signatureService.GetSignatureImageContentAsync(null, doc.SubscriptionId, signatureImageUpload, user);

                    foreach (var sm in signatureMarks)
                    {
                        sm.AlignTextOnTop = signatureImage?.AlignTextOnMiddle != true; // When there is "use this signner", the signer image has AlignTextOnMiddle set as true and the SignatureMark.AlignTextOnTop must be false.
                        if (signatureImage != null) // SignatureImages associated at this time
                        {
                            sm.ImageBlobStorageFolder = BlobStorageFolders.SignatureImages;
                            sm.ImageMimeType = mimeType;
                            sm.ImageStorageId = signatureImage.ImageStorageId;
                            sm.HideSignerInformation = !signatureImage.ShowSignerInformation;
                        }

                        // The mark is flagged to be stamped into the PDF rather than on the CMS.
                        sm.IsStampedOnCMS = false;
                        sm.IsReadyToBeStamped = true;
                    }
                }
            }

            return marksToBeStamped;
        }

        private void checkNoPositionOnSignatureSheet(Document doc, IEnumerable<DocumentMarkPositionModel> positions)
        {
            // Null positions are ignored. Only the first position found on the sheet is reported.
            var offSignatureSheetPosition = positions.FirstOrDefault(p => p != null && SignatureSheetService.IsOnSheet(doc, p.PageNumber));
            if (offSignatureSheetPosition != null)
            {
                var firstSheetPage = SignatureSheetService.FirstSheetPage(doc);
                throw exception.Api(ErrorCodes.E0438_CannotPlaceMarkOnSignatureSheet,
                    new { AttemptedPage = offSignatureSheetPosition.PageNumber, LastPreSheetPage = firstSheetPage.HasValue ? firstSheetPage.Value - 1 : (int?)null });
            }
        }

        private static List<DocumentMarkDto> oneMarkOfEachTypePerSignRuleMember(Document doc, List<DocumentMarkDto> marks)
        {
            // Distinct keeps the first mark of each key. In Approval documents, manual marks are
            // unique per type and page: signature marks on pages 1, 1 and 3 keep pages 1 and 3.
            // Otherwise only the first mark of each type remains.
            var comparer = doc.SignatureType == SignatureTypes.Approval
                ? (IEqualityComparer<DocumentMarkDto>)new DocumentMarkDtoTypeAndPageNumberEqualityComparer()
                : new DocumentMarkDtoTypeEqualityComparer();

            return marks
                .Where(m => !m.IsAutoPositioned)
                .Distinct(comparer)
                .Concat(marks
                    .Where(m => m.IsAutoPositioned)
                    .Distinct(new DocumentMarkDtoTypeEqualityComparer()))
                .ToList();
        }

        private static bool marksAreDeduplicatedByPage(Document doc, List<DocumentMarkDto> marks)
        {
            // All three conditions must hold. A list with no page numbers is never treated as
            // deduplicated by page.
            return doc.SignatureType == SignatureTypes.Approval
                && doc.MimeType == "application/pdf"
                && marks.Any(m => m.PageNumber.HasValue);
        }

        /// <summary>
        /// Converts the absolute page number each mark carries (assigned down
        /// the page-0 chain from the creator’s overflow state) into the number
        /// of the page the file being signed actually has. A page-0 position
        /// resolves onto the file’s last page in THIS run — so markers repositioned
        /// after the document gained pages always land on the last page at run
        /// time, no matter what number each mark happened to carry.
        /// </summary>
        private async Task resolveMarkPagesAgainstTheFileToBeSignedAsync(Document doc, List<DocumentMarkDto> marks)
        {
            var (file, isFirstSignature) = await getDocumentFileStreamAsync(doc);
            // The stream is disposed here. It is opened only to count pages.
            using (file)
            {
                int numberOfPages = documentMarkService.GetPdfNumberOfPages(file);
                // On a first signature the signature sheet has not been appended yet, but it will
                // be before signing. The page count is therefore taken including the sheet, so a
                // page-0 mark resolves onto the true last page.
                int pagesToBeSigned = isFirstSignature ? SignatureSheetService.PagesIncludingSheet(doc, numberOfPages) : numberOfPages;
                marks.ForEach(m => m.PageNumber = Melsano.Signer.Site.Classes.Pdfs.PdfStructureUtils.ResolvePageNumber(m.PageNumber, pagesToBeSigned));
            }
        }
    }
}
