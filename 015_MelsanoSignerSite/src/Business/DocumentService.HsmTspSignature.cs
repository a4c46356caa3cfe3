/*
 * Implements the parts of DocumentService that sign with an HSM-held certificate and that start
 * trust-service-provider (TSP) signing, plus helpers that load a document's current file, gather
 * the marks to stamp and resolve who a signing ticket belongs to. In a fast signature,
 * HsmFastSignatureAsync resolves the target folder and calls hsmSignFileAsync, which stamps marks
 * on the upload, signs it and records the certificate use. It then builds the document from the
 * signed stream. The three public TSP entry points differ only in the code, state, session and
 * Cloudhub flag they pass to a shared SignWithTspAsync. Mark helpers work on DocumentMarkDto lists
 * and write changes back onto the tracked document's DocumentMarks collection.
 */
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Returns the bytes to sign next: the latest signed CMS if one exists, otherwise the
        /// original upload. The flag tells the caller whether this will be the document's first
        /// signature. doc.SignedDocument is dereferenced, so it must be loaded and non-null.
        /// </summary>
        private async Task<(MemoryStream fileStream, bool isFirstSignature)> getDocumentFileStreamAsync(Document doc)
        {
            // The storage id and the folder must agree: a CMS id is only valid in the CMS folder,
            // and the original FileStorageId only in the Documents folder.
            var fileStorageId = doc.SignedDocument.CMSStorageId ?? doc.FileStorageId;
            var currentFolder = doc.SignedDocument.CMSStorageId == null ?
                BlobStorageFolders.Documents :
                BlobStorageFolders.CMS; // If the document wasn't signed yet, the doc.CMSStorageId is null and we'll fetch the FileStorageId
            // Derived from the same null check as the folder, so a document with no CMS yet
            // reports true and one with an existing CMS reports false.
            bool isFirstSignature = doc.SignedDocument.CMSStorageId == null;

            var fileStream = await blobStorage.GetStreamAsync(
                currentFolder,
                fileStorageId);

            return (fileStream, isFirstSignature);
        }

        /// <summary>
        /// Builds the full list of marks to stamp for one signing step, in three groups: this
        /// action's pre- or auto-positioned marks still to be stamped, marks newly created from the
        /// supplied positions, and marks already ready but not yet on the CMS. The pre-positioned
        /// group is only gathered when both doc and flowAction are given. When asked, the user's
        /// uploaded initials or signature image is also stored as their default.
        /// </summary>
        private async Task<List<DocumentMarkDto>> updateMarksToBeStampedAsync(
            Document? doc = null,
            FlowAction? flowAction = null,
            User? user = null,
            List<DocumentMarkPositionModel>? signaturePositions = null,
            List<DocumentMarkPositionModel>? signatureInitialsPositions = null,
            DocumentMarkPositionModel? authenticationStampPosition = null,
            ImageUploadModel? initialsImage = null,
            SignatureImageUploadModel? signatureImage = null)
        {

            Guid? signRuleUserId = null;    // Initializes the id of who has signed a document if the document was associated with a signature rule

            var actionPrePositionedMarks = new List<DocumentMarkDto>();

            if (doc is not null && flowAction is not null)
            {
                // Every manually sent position is checked, including the authentication stamp
                // position, which may be null, so none lands on the signature sheet before any
                // marks are built.
                checkNoPositionOnSignatureSheet(doc, (signaturePositions ?? new List<DocumentMarkPositionModel>())
                                                        .Concat(signatureInitialsPositions ?? new List<DocumentMarkPositionModel>())
                                                        .Append(authenticationStampPosition));

                // Gets all the pre marks associated with this action from the doc received
                actionPrePositionedMarks = doc.DocumentMarks
                                        .Where(dm => (dm.IsPrePositioned || dm.IsAutoPositioned)
                                            && dm.FlowActionId == flowAction.Id
                                            && !dm.IsReadyToBeStamped)
                                        .ToList()
                                        .ConvertAll(dm => new DocumentMarkDto(dm));

                // With initials disabled for this action, pre-placed initials marks are dropped,
                // so no initials image is stamped even if the document defines them.
                if (flowAction.SignatureInitialsMode == SignatureInitialsModes.Disabled)
                {
                    // Removes the initials marks from the list
                    actionPrePositionedMarks.RemoveAll((m) =>
                    {
                        return m.Type == DocumentMarkType.SignatureInitials;
                    });
                }

                // Removes auto-positioned marks from being used when positions are manually sent
                if (signaturePositions?.Count > 0)
                {
                    // Manual positions override automatic placement per type: sending, say, two
                    // signature positions drops auto-positioned signature marks, but keeps
                    // signature marks pre-positioned by hand and leaves initials untouched.
                    actionPrePositionedMarks.RemoveAll((m) => m.IsAutoPositioned && m.Type == DocumentMarkType.Signature);
                }
                if (signatureInitialsPositions?.Count > 0)
                {
                    actionPrePositionedMarks.RemoveAll((m) => m.IsAutoPositioned && m.Type == DocumentMarkType.SignatureInitials);
                }

                // Sign rule marks are shared by the rule's members, so they are resolved to page
                // numbers if needed, reduced to one mark of each type per member, and tagged with
                // this member's rule-user id.
                if (flowAction is SignRule) 
                { // Apply the pre positioned marks to the right person
                    if(marksAreDeduplicatedByPage(doc, actionPrePositionedMarks))
                    {
                        await resolveMarkPagesAgainstTheFileToBeSignedAsync(doc, actionPrePositionedMarks);
                    }
                    actionPrePositionedMarks = oneMarkOfEachTypePerSignRuleMember(doc, actionPrePositionedMarks);
                    // First throws if the user is not among the rule's users, and user must be
                    // non-null here.
                    signRuleUserId = ((SignRule)flowAction).SignRuleUsers.First(sru => sru.UserId == user!.Id).Id;
                    actionPrePositionedMarks.ForEach(m => m.SignRuleUserId = signRuleUserId);
                }


                // Fills in the user-specific data (such as the initials image) on the chosen
                // pre-positioned marks before they are merged with the new ones.
                await documentMarkService.FillPrePositionedMarksInfoAsync(actionPrePositionedMarks, user!, initialsImage);
            }

            // Creates a DTO with the information of each new mark and also generates a image storage id for
            // each of them, so we know what they'll be when they are effectively created on the database
            var newMarks = await documentMarkService.CreateActionMarksAsync(flowAction!, user!, signRuleUserId,
                actionPrePositionedMarks, signaturePositions, signatureInitialsPositions, authenticationStampPosition, initialsImage);


            // Converts prePositionedMarks to a DTO, so we can treat them the same way as newMarks
            var pendingMarks = new List<DocumentMarkDto>();
            // This group is not filtered by flow action: every mark already flagged ready but not
            // stamped on the CMS is carried along, whichever action created it.
            if (doc is not null)
            {
                pendingMarks = doc.DocumentMarks
                    .Where(dm => dm.IsReadyToBeStamped && !dm.IsStampedOnCMS)
                    .ToList()
                    .ConvertAll(dm => new DocumentMarkDto(dm));
            }
            // Save users signature and initials mark image if the user uploaded them
            bool saveInitials = initialsImage?.Save ?? false;
            bool saveSignature = signatureImage?.Save ?? false;
            // Both image updates are followed by a single SaveChangesAsync, and nothing is saved
            // when neither upload asked for it.
            if (saveInitials || saveSignature)
            {
                if (saveInitials)
                {
                    var model = new SignatureInitialsImagePostRequest
                    {
                        ImageStorageId = initialsImage!.Id,
                        MimeType = initialsImage.ContentType,
                    };

                    await signatureInitialsImageService.UpdateAsync(model, user!, false);
                }

                if (saveSignature)
                {
                    var request = new SignatureImageUpdateRequest
                    {
                        ImageStorageId = signatureImage!.Id,
                        MimeType = signatureImage.ContentType,
                        AlignTextOnMiddle = signatureImage.AlignTextOnMiddle,
                        ShowSignerInformation = signatureImage.ShowSignerInformation
                    };

                    await signatureImageService.SetDefaultSignatureImageAsync(request, user!, false);
                }

                await dbContext.SaveChangesAsync();
            }

            // Order is pre-positioned, then new, then pending; for example 1 pre-positioned, 2 new
            // and 1 pending mark yield a list of 4 in that order.
            return actionPrePositionedMarks.Concat(newMarks).Concat(pendingMarks).ToList();
        }

        /// <summary>
        /// Writes a list of mark DTOs back onto the tracked document: DTOs with an Id update the
        /// matching mark, and those without one are added as new marks. A null list does nothing.
        /// Only stamping state, image, rule-user and display fields are copied onto existing marks,
        /// so their type and position stay as stored. Marks handled before an unknown Id stay
        /// changed in memory when the exception is thrown.
        /// </summary>
        private void applyChangesToDocumentMarks(Document doc, List<DocumentMarkDto>? changedMarks)
        {
            if (changedMarks is not null)
            {
                foreach (var changedMark in changedMarks)
                {
                    if (changedMark.Id.HasValue)
                    {
                        // We are editing an existing mark
                        DocumentMark? dbMark = doc.DocumentMarks.FirstOrDefault(dm => dm.Id == changedMark.Id);

                        // An Id that is not among this document's marks is rejected, so DTOs
                        // cannot edit marks of another document.
                        if (dbMark is null) throw exception.Api(ErrorCodes.DocumentMarkNotFound);

                        dbMark.IsReadyToBeStamped = changedMark.IsReadyToBeStamped;
                        dbMark.IsStampedOnCMS = changedMark.IsStampedOnCMS;
                        dbMark.ImageBlobStorageFolder = changedMark.ImageBlobStorageFolder;
                        dbMark.ImageStorageId = changedMark.ImageStorageId;
                        dbMark.ImageMimeType = changedMark.ImageMimeType;
                        dbMark.SignRuleUserId = changedMark.SignRuleUserId;
                        dbMark.HideSignerInformation = changedMark.HideSignerInformation;
                        dbMark.AlignTextOnTop = changedMark.AlignTextOnTop;
                    }
                    else
                    {
                        doc.DocumentMarks.Add(changedMark.ToDocumentMark());
                    }
                }
            }
        }

        public async Task<HsmFastSignatureResponse> HsmFastSignatureAsync(HsmFastSignatureRequest request, ClaimsPrincipal? claims)
        {
            // The permission check sits outside the try, so its failures propagate instead of
            // becoming an unsuccessful response.
            await requireRootPermissionIfUserAsync(claims, Permissions.DocumentFastSign);

            try
            {
                var (subscription, folder) = await folderService.GetOrCreateFolderToAddDocAsync(
                    request.OrganizationId,
                    request.FolderId,
                    claims,
                    request.NewFolderName);

                // Passing isFastSignature true makes the helper process the raw upload and return
                // the storage key used when creating the document.
                var (fileStream, mark, fileKey) = await hsmSignFileAsync(
                    @file: request.File,
                    certificateId: request.CertificateId,
                    hsmPin: request.HsmPin,
                    userTimeZoneOffset: request.UserTimeZoneOffset,
                    title: request.Title,
                    isFastSignature: true,
                    subscription: subscription);

                var marks = new List<DocumentMarkDto>();

                // A mark exists only when the request file carried signature positions, so the
                // document may be created with no marks.
                if (mark != null) marks.Add(mark);

                var doc = await CreateDocFromFastSignatureAsync(
                    fileStream,
                    request.File,
                    subscription,
                    folder,
                    request.FolderId, request.NewFolderName,
                    claims,
                    marks,
                    fileKey,
                    request.NotifiedEmails,
                    request.NotifiedEmailsData,
                    request.Title);

                // Notifications are queued only after the document has been created, so they can
                // refer to its id.
                enqueueNotSentNotifications(doc);

                return new HsmFastSignatureResponse
                {
                    ValidationResults = null,
                    Success = true,
                    DocumentId = doc.Id
                };
            }
            catch (ValidationException e)
            {
                // Only validation failures are turned into a response with Success false and no
                // document id; any other exception propagates.
                return new HsmFastSignatureResponse
                {
                    ValidationResults = mc.ToModel(e.ValidationResults),
                    Success = false,
                    DocumentId = null
                };
            }
        }

        /// <summary>
        /// Signs one file with the current user's HSM certificate. It first checks that the HSM is
        /// enabled and that the certificate is HSM-backed, then pairs the decoded certificate with
        /// the private key unlocked by the PIN. It loads the input, stamps existing marks and signs
        /// it as a first signature. The certificate's use count is saved afterwards. docKey is only
        /// set on the fast-signature path.
        /// </summary>
        private async Task<(MemoryStream completedSignature, DocumentMarkDto? signatureMark, string? fileKey)> hsmSignFileAsync(
            SignatureFileModel file, Guid certificateId, string hsmPin,
            int? userTimeZoneOffset, JsonStandardPkis? pki = null, string? title = null,
            bool? isFastSignature = false,
            Subscription? subscription = null)
        {

            // Checked before any certificate lookup or key access, so a disabled HSM fails fast
            // with a specific error code.
            if (!hsmConfig.Enabled) throw exception.Api(ErrorCodes.HsmNotEnabled);

            // The null-forgiving operator assumes an authenticated user. The certificate lookup is
            // scoped to that user.
            var user = business.UserAgent()!;

            var certificateUser = await certificateRepository.SelectByIdUserAsync(certificateId, user);

            var certificate = certificateUser.Certificate;

            if (string.IsNullOrEmpty(certificate.HsmKeyId)) throw exception.Api(ErrorCodes.CertificateNotHsm);

            var certBytes = await certificateService.GetHsmCertificateContentAsync(certificate);
            var cert = CertificateUtilities.DecodePKCertificateExternal(certBytes, exception);
            // The PIN is only used here to obtain the HSM private key paired with the certificate.
            var certificateWithKey = new PKCertificateWithKey(cert, certificateService.GetHsmPrivateKey(certificate, hsmPin));

            // Process file that came from the CMS
            MemoryStream input;
            string? docKey = null;
            // Fast signatures start from the raw upload, which must be processed and stored.
            // Otherwise the file is read as already uploaded, by its id, from the Uploads folder.
            if (isFastSignature == true)
            {
                (input, docKey) = await processUploadedFileAsync(file, null, null, subscription?.Id);
            }
            else
            {
                input = await blobStorage.GetStreamAsync(BlobStorageFolders.Uploads, file.Id);
            }

            // Only the first signature position is used; with three positions sent, the mark is
            // placed at the first and the rest are ignored. The mark is flagged auto-positioned.
            DocumentMarkDto? signatureMark = file.SignaturePositions?.Any() == true ?
                            (new(
                                DocumentMarkType.Signature,
                                file.SignaturePositions!.First(),
                                null
                            ) { IsAutoPositioned = true })
                            : null;

            // Marks are drawn onto the file before signing, because changing the content
            // afterwards would break the signature. Only the resulting stream is used here.
            var (completedSignatureFromCMS, _, _) = await setSignaturesAndAuthenticationMarksAsync(input, user, file);

            var completedSignature = await signatureService.SignFileWithCertificateAsync(
                file: completedSignatureFromCMS,
                mimeType: file.ContentType,
                isFirstSignature: true,
                signatureMark: signatureMark,
                certificate: certificateWithKey,
                user: user,
                userTimeZoneOffset: userTimeZoneOffset,
                signatureImage: certificateUser.SignatureImage,
                flowActionTitle: title,
                subscription: subscription,
                signatureImageUpload: file.SignatureImage,
                signatureType: getDefaultFastSignatureType()
            );

            // The use count is incremented only after signing succeeds, and SaveChangesAsync
            // persists it together with any other pending changes.
            await certificateService.IncrementCertificateUseAsync(certificate.Id);
            await dbContext.SaveChangesAsync();

            return (completedSignature.SignedFile, signatureMark, docKey);
        }

        /// <summary>
        /// Authorization-code path: code and state come from the request, there is no encoded
        /// session, and Cloudhub is never used.
        /// </summary>
        public async Task<CompleteSignatureResponse> SignWithTspAsync(TrustServiceProviderSignRequest request,
            string? ipAddress) =>
                await SignWithTspAsync(
                    request: request,
                    code: request.Code,
                    state: request.State,
                    encodedSession: null,
                    ipAddress: ipAddress,
                    viaCloudhub: false);
        /// <summary>
        /// Session path: the encoded session and the Cloudhub flag come from the request, and code
        /// and state are null.
        /// </summary>
        public async Task<CompleteSignatureResponse> SignWithTspSessionAsync(TrustServiceProviderSessionSignRequest request,
            string? ipAddress) =>
                await SignWithTspAsync(
                    request: request,
                    code: null,
                    state: null,
                    encodedSession: request.Session,
                    ipAddress: ipAddress,
                    viaCloudhub: request.ViaCloudhub);

        /// <summary>
        /// Active-session path: only the request and IP address are forwarded, with no code, state
        /// or session.
        /// </summary>
        public async Task<CompleteSignatureResponse> SignWithTspActiveSessionAsync(TrustServiceProviderActiveSessionSignRequest request,
            string? ipAddress) =>
                await SignWithTspAsync(
                    request: request,
                    code: null,
                    state: null,
                    encodedSession: null,
                    ipAddress: ipAddress,
                    viaCloudhub: false);

        /// <summary>
        /// Finds the document, flow action, acting user and decoded ticket for a signing ticket.
        /// Both ticket kinds are decoded with validity enforced. Batch tickets locate the document
        /// through the entry whose flow action matches flowActionId, and ignore key. Single tickets
        /// load the document by key and IP address, take the flow action id from the ticket and
        /// ignore the flowActionId argument.
        /// </summary>
        private async Task<(Document, FlowAction?, User?, FlowActionTicket)> resolveTicketSignerAsync(string ticket, Guid flowActionId, string key, string? ipAddress)
        {
            Document doc;
            FlowAction? flowAction;
            if (flowActionTicketProvider.IsBatchActionTicket(ticket))
            {
                var batchTicket = await flowActionTicketProvider.DecodeBatchAsync(ticket, ensureValidity: true);
                // A batch ticket that does not list the requested flow action is rejected, so one
                // batch cannot be used to reach an action outside it.
                var matchingEntry = batchTicket.FlowActions.FirstOrDefault(e => e.FlowActionId == flowActionId)
                                        ?? throw exception.Api(ErrorCodes.TicketDocumentMissing);
                doc = await documentRepository.SelectByIdAsync(matchingEntry.DocumentId, false, true);
                flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);
                var actionUser = flowActionService.GetActionUser(flowAction!, matchingEntry.RuleUserId);
                return new(doc, flowAction, actionUser, batchTicket);
            }
            else
            {
                var ticketData = await flowActionTicketProvider.DecodeAsync(ticket, ensureValidity: true);
                doc = await documentRepository.SelectByKeyAsync(key, ipAddress, true, false, false, true);
                flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == ticketData.FlowActionId);
                // The rule-user id from the ticket picks the acting member when the action is a
                // sign rule. The action comes from FirstOrDefault and is assumed to exist.
                var actionUser = flowActionService.GetActionUser(flowAction!, ticketData.RuleUserId);
                return new(doc, flowAction, actionUser, ticketData);
            }
        }
    }
}
