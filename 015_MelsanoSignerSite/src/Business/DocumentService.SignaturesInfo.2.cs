/*
 * Builds the public views of a document: what a ticket holder sees for a flow action, and the
 * signature validation data for documents, uploaded files and envelope parts.
 * getPublicInfoInternalAsync resolves the acting user from the kind of flow action, can issue
 * tickets for that user's other signing actions, and passes everything to mc.ToInfoModel.
 * Signature validation goes through signatureService.GetSignersAsync and then convertSignersAsync,
 * which decides once per list whether evidences are hidden and converts each signer, loading its
 * evidences from blob storage. The public lookup by key tries a document first, then an uploaded
 * file, and last the scanner service.
 */
using System.Security.Claims;
using Melsano.Datavalid.Api.Telrivik.HashConsultation;
using Melsano.Pki;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.ApprovalLibrary.UploadedDocuments;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Flows.RevisionCorrection;
using Melsano.Signer.Api.Flows.Revisions;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Identifiers;
using Melsano.Signer.Api.Messages;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Conventions;
using Melsano.Signer.Core.ApprovalLibrary.UploadedDocuments;
using Melsano.Signer.Resources;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// User fields are filled only when the action is still pending for this user; otherwise
        /// they stay null and the model gets little more than the action status. For rules,
        /// ruleUserStatus carries the rule user's own outcome while the rule as a whole is still
        /// pending.
        /// </summary>
        private async Task<PublicActionInfoModel> getPublicInfoInternalAsync(Document doc, FlowAction flowAction,
            FlowActionTicketDto ticketData, string rawTicket, bool getPendingSignatureTickets)
        {

            // All of these start as null and are set only inside a pending branch below, so a
            // finished action yields a model without user data, QR code or email.
            Guid? userId = null;
            string? userIdentifier = null;
            List<Identifier>? userIdentifiers = null;
            string? qrCode = null;
            string? userEmail = null;
            string? userName = null;
            FlowAction? pendingFlowAction = null;
            ActionStatus? ruleUserStatus = null;

            switch (flowAction)
            {
                case Entities.Signer signer:
                    {
                        if (signer.Status == ActionStatus.Pending)
                        {
                            pendingFlowAction = signer;
                            userId = signer.UserId;
                            userName = signer.User.Name;
                            userIdentifier = signer.User.Identifier;
                            userIdentifiers = signer.User.Identifiers;
                            // A signer's email is exposed only when email receival is one of the
                            // required authentications, whereas an approver's email is always set.
                            if (signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.EmailReceival))
                                userEmail = signer.User.EmailAddress;

                            // The QR code is built from the configured site URL, the document key
                            // and the raw ticket; only pending signers and sign rules get one,
                            // approvers never do.
                            qrCode = Api.QRCode.SignerQRCode.CreatePublicSignatureQRCodeV2(new Uri(generalConfig.Value.SiteUrl),
                                doc.Key, rawTicket);
                        }
                    }
                    break;
                case Approver approver:
                    if (approver.Status == ActionStatus.Pending)
                    {
                        pendingFlowAction = approver;
                        userId = approver.UserId;
                        userName = approver.User.Name;
                        userIdentifier = approver.User.Identifier;
                        userIdentifiers = approver.User.Identifiers;
                        userEmail = approver.User.EmailAddress;
                    }
                    break;
                case SignRule signRule:
                    {
                        // A sign rule can have several users, so the ticket's RuleUserId picks
                        // which one this call is about.
                        var signRuleUser = flowActionService.GetSignRuleUser(signRule, ticketData.RuleUserId);
                        // Both the rule and this rule user must be open. If another user of the
                        // same rule has signed but this one has neither signed nor refused, the
                        // branch is still taken.
                        if (signRule is { Status: ActionStatus.Pending }
                            && signRuleUser is { SignatureDate: null, RefusalDate: null })
                        {
                            pendingFlowAction = signRule;
                            userId = signRuleUser.UserId;
                            userName = signRuleUser.User.Name;
                            userIdentifier = signRuleUser.User.Identifier;
                            userIdentifiers = signRuleUser.User.Identifiers;
                            if (signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.EmailReceival))
                            {
                                userEmail = signRuleUser.User.EmailAddress;
                            }

                            qrCode = Api.QRCode.SignerQRCode.CreatePublicSignatureQRCodeV2(new Uri(generalConfig.Value.SiteUrl),
                                doc.Key, rawTicket);
                        }

                        // The rule is still pending but this user has already acted, so their own
                        // result is reported. If both dates were set, the signature date wins and
                        // the status is Ok.
                        if (signRule is { Status: ActionStatus.Pending }
                            && (signRuleUser.SignatureDate.HasValue || signRuleUser.RefusalDate.HasValue))
                        {
                            ruleUserStatus = signRuleUser.SignatureDate.HasValue ? ActionStatus.Ok : ActionStatus.Denied;
                        }
                    }
                    break;
                case ApproverRule approverRule:
                    {
                        var approverRuleUser = flowActionService.GetApproverRuleUser(approverRule, ticketData.RuleUserId);

                        if (approverRule is { Status: ActionStatus.Pending } && !approverRuleUser.IsApproved && !approverRuleUser.IsRefused)
                        {
                            pendingFlowAction = approverRule;
                            userId = approverRuleUser.UserId;
                            userName = approverRuleUser.User.Name;
                            userIdentifier = approverRuleUser.User.Identifier;
                            userIdentifiers = approverRuleUser.User.Identifiers;
                            // The address stored on the rule user is preferred, and the user
                            // account's address is only the fallback.
                            userEmail = approverRuleUser.EmailAddress ?? approverRuleUser.User.EmailAddress;
                        }

                        if (approverRule.Status is ActionStatus.Pending
                            && (approverRuleUser.IsApproved || approverRuleUser.IsRefused))
                        {
                            // IsApproved is checked first, so a user marked both approved and
                            // refused is reported as Ok.
                            ruleUserStatus = approverRuleUser.IsApproved ? ActionStatus.Ok : ActionStatus.Denied;
                        }
                    }
                    break;
                default:
                    // Any flow action type other than the four handled above is treated as a
                    // configuration error.
                    throw exception.Api(ErrorCodes.ConfigurationErrorFlowAction);
            }

            // Envelope parts are loaded only for envelopes; for other documents the model gets
            // null rather than an empty list.
            List<DocumentFile>? files = doc.IsEnvelope
                ? await documentFileRepository.SelectByDocumentIdAndTypeAsync(doc.Id,
                    DocumentFileTypes.EnvelopePart)
                : null;

            List<string> pendingSignatureTickets = new();
            // Approvers and approver rules never get pending signature tickets, since only signing
            // actions need them. For a signer, one ticket is issued per signing-type action of this
            // user in the document, so the caller can move on to the other signatures without a
            // new link.
            if (flowAction is not (Approver or ApproverRule) && getPendingSignatureTickets)
            {
                // The user is resolved through the same RuleUserId, so for a sign rule tickets go
                // to the rule user's account rather than to the rule.
                var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);
                // Only signing action types are considered, so approval actions in the document
                // never yield a ticket here.
                var flowActionsWithSignRule = doc.FlowActions.Where(fa => fa.ActionType is
                    ActionTypes.ElectronicSign or
                        ActionTypes.DigitalSign or
                        ActionTypes.Picture or
                        ActionTypes.ElectronicProfileSign or
                        ActionTypes.DigitalProfileSign);
                foreach (var action in flowActionsWithSignRule)
                {
                    // A sign rule with no rule user for this user is skipped, so no ticket is
                    // issued for it.
                    // For actions that are not sign rules, ruleUserId stays null and the ticket is
                    // issued without a rule user.
                    SignRuleUser? rule = (action as SignRule)?.SignRuleUsers.FirstOrDefault(ruleUser =>
                        ruleUser.UserId == user.Id);
                    if (action is SignRule && rule == null)
                        continue;
                    // Another participant's signer action gets no ticket either.
                    if (action is Entities.Signer signerAction && signerAction.UserId != user.Id)
                        continue;
                    Guid? ruleUserId = rule?.Id;
                    // The requester from the incoming ticket takes precedence over the user, so a
                    // ticket issued on someone's behalf keeps the same requester in the new
                    // tickets.
                    string pendingFlowActionTicket = await flowActionTicketProvider.IssueUserTicketAsync(action.Id, ticketData.RequesterUserId ?? user.Id, ruleUserId);
                    pendingSignatureTickets.Add(pendingFlowActionTicket);
                }
            }

            // This runs after the ticket loop, which reads doc.FlowActions; clearing the list
            // earlier would leave nothing to issue tickets for. The model then receives the
            // document without its participant list.
            if (appGeneralConfig.HideParticipantsListAndOrderOfActionsForNonManagers)
            {
                doc.FlowActions = null;
            }
            // The hide-download flag is looked up per subscription of the document.
            var hideDownloadDocumentOption = await subscriptionService.CheckHideDownloadOptionForPendingDocumentsAsync(doc.SubscriptionId);

            // flowAction.Status is passed even when the action is not pending, so the page can
            // show a finished state.
            return mc.ToInfoModel(flowAction.Id, doc, pendingFlowAction, ticketData.IsExpired, userIdentifier,
                qrCode, flowAction.Status, userId, userEmail, userName, ticketData.AuthenticationType,
                hideDownloadDocumentOption, userIdentifiers, files, pendingSignatureTickets, ruleUserStatus);
        }

        /// <summary>
        /// Turns a ticket id into the public signature page URI: the ticket is decoded to find its
        /// flow action, whose document supplies the key, and the same ticket string goes into the
        /// URI.
        /// </summary>
        public async Task<Uri> GetPublicSignatureRedirectUrlAsync(Guid ticket)
        {
            string ticketStr = ticket.ToString();
            var ticketData = await flowActionTicketProvider.DecodeAsync(ticketStr);
            var flowAction = await flowActionRepository.SelectSimpleWithDocumentAsync(ticketData.FlowActionId);

            return mailFormatter.GetPublicSignatureUri(flowAction.Document.Key, ticketStr);
        }

        /// <summary>
        /// Reads the signed CMS from the CMS folder by the document's storage id; start is passed
        /// as the offset into the signatures, and the flow actions, forced CAdES flag and signature
        /// type are forwarded to the validation.
        /// </summary>
        private async Task<DocumentSignaturesInfoModel> getSignaturesInfoAsync(Document doc, bool hasPermissionToViewCompleteEvidences = false, int? start = null, bool maskIdentifier = false)
        {
            List<SignerDto> signers = await signatureService.GetSignersAsync(BlobStorageFolders.CMS,
                doc.SignedDocument.CMSStorageId, doc.MimeType, true, doc.FlowActions, doc.ForceCadesSignature, start, doc.SignatureType, doc.SecurityContextId);
            return mc.ToSignaturesInfoModel(doc, await convertSignersAsync(signers, hasPermissionToViewCompleteEvidences, maskIdentifier));
        }

        /// <summary>
        /// An uploaded file is read from the Uploads folder by its own storage id, but signature
        /// type and security context come from its parent document. Complete evidences are never
        /// granted on this path.
        /// </summary>
        private async Task<DocumentSignaturesInfoModel> getSignaturesInfoAsync(DocumentFile file, bool maskIdentifier = false)
        {
            List<SignerDto> signers = await signatureService.GetSignersAsync(BlobStorageFolders.Uploads,
                file.FileStorageId, file.MimeType, true, signatureType: file.Document.SignatureType, securityContextId:file.Document.SecurityContextId);
            return mc.ToSignaturesInfoModel(file, await convertSignersAsync(signers, maskIdentifier: maskIdentifier));
        }

        private async Task<List<SignerModel>> convertSignersAsync(List<SignerDto> signers, bool hasPermissionToViewCompleteEvidences = false, bool maskIdentifier = false)
        {
            List<SignerModel> models = new();

            var currentAgent = business.CurrentAgent;
            // Evidences are hidden only when the configuration asks for it and the caller is not
            // an Application agent; an anonymous caller with no agent also falls under the rule.
            // The value is computed once and shared by every signer in the list.
            bool hideEvidencesInPublicValidation =
                electronicSignatureConfig.Value.HideEvidencesInPublicValidation &&
                (currentAgent == null || currentAgent is not Application);
            
            foreach (SignerDto signer in signers)
            {
                models.Add(await convertSignerAsync(signer, hasPermissionToViewCompleteEvidences, hideEvidencesInPublicValidation, maskIdentifier));
            }

            return models;
        }

        private async Task<SignerModel> convertSignerAsync(SignerDto dto, bool hasPermissionToViewCompleteEvidences, bool hideEvidences, bool maskIdentifier = false)
        {
            // Without masking, the raw identifier is kept; with masking, the handler for the
            // signer's identifier type formats it in masked form.
            string identifier = dto.Identifier;
            if (maskIdentifier)
            {
                var handler = identifierHandlerProvider.GetHandlerOfType(dto.IdentifierType);
                identifier = handler.Format(dto.Identifier, masked: true);
            }

            // When evidences are hidden, the evidences call is skipped entirely, so no blob is
            // read for this signer.
            SignerModel signerModel = new SignerModel()
            {
                AttributeCertificates = dto.AttributeCertificates,
                CertificateThumbprint = dto.CertificateThumbprint,
                CompanyIdentifier = dto.CompanyIdentifier,
                CompanyName = dto.CompanyName,
                EmailAddress = dto.EmailAddress,
                Identifier = identifier,
                IdentifierType = dto.IdentifierType,
                IsElectronic = dto.IsElectronic,
                IssuerName = dto.IssuerName,
                SigningTime = dto.SigningTime,
                SubjectName = dto.SubjectName,
                ValidationResults = dto.ValidationResults,
                Evidences = hideEvidences
                    ? null
                    : await getEvidencesModelAsync(dto, hasPermissionToViewCompleteEvidences),
                IsTimestamp = dto.IsTimestamp,
                ValidityStart = dto.ValidityStart,
                ValidityEnd = dto.ValidityEnd,
                SignatureTimestamps = dto.SignatureTimestamps,
                ArchiveTimestamps = dto.ArchiveTimestamps
            };

            return signerModel;
        }

        private async Task<EvidencesModel?> getEvidencesModelAsync(SignerDto dto, bool hasPermissionToViewCompleteEvidences)
        {
            // Null is returned in three cases: no evidence storage id, no blob under that id, or
            // an evidence set that holds nothing.
            string? evidenceStorageId = dto.EvidencesStorageId;

            if (string.IsNullOrEmpty(evidenceStorageId))
            {
                return null;
            }

            byte[]? content = await blobStorage.GetIfExistsAsync(BlobStorageFolders.SignatureEvidences, evidenceStorageId);
            if (content == null)
            {
                return null;
            }

            var templateModel = SignatureEvidencesModel.Deserialize(content);
            if (!templateModel.HasAny())
                return null;

            // The download link points at the evidences API route for this storage id and is
            // produced by the access ticket provider.
            string downloadLink = accessTicketProvider.GetDownloadLink($"/api/documents/evidences/{evidenceStorageId}");
            // The stored SHA-256 and the raw content travel with the model, and the permission
            // flag decides how complete the evidences shown are.
            return mc.ToModel(templateModel, dto.EvidencesSha256, content, hasPermissionToViewCompleteEvidences, downloadLink);
        }

        /// <summary>
        /// Validates an uploaded file given directly by id and MIME type, starting at the request's
        /// offset. A null or empty signer list means the file has no signatures and raises
        /// DocumentFileNotSigned.
        /// </summary>
        public async Task<List<SignerModel>> GetSignaturesInfoAsync(SignaturesInfoRequest request)
        {
            logger.LogTrace("Validating signatures for file {FileId} mime type {MimeType} offset {Offset}", request.FileId, request.MimeType, request.Offset);

            var signers = await signatureService.GetSignersAsync(BlobStorageFolders.Uploads, request.FileId.ToString(), request.MimeType, true, signatureType: request.SignatureType, securityContextId: request.SecurityContextId, start:request.Offset);
            if (signers == null || signers.Count == 0)
                throw exception.Api(ErrorCodes.DocumentFileNotSigned);

            logger.LogTrace("End signature validation for file {FileId} mime type {MimeType} offset {Offset}", request.FileId, request.MimeType, request.Offset);

            return await convertSignersAsync(signers);
        }

        public async Task<DocumentSignaturesInfoResponse> GetSignaturesInfoAsync(string key, string ipAddress, int? offset = null, string? ticket = null)
        {
            // Lookup order is document by key, then uploaded file by key, then the scanner; the
            // first match ends the search.
            logger.LogTrace("Validating signatures for key {Key} offset {Offset}", key, offset);
            
            Document? doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
            // The masking setting applies to both the document and the uploaded file paths.
            var maskIdentifier = appGeneralConfig.MaskUserIdentifier;

            if (doc != null)
            {
                // When public validation is disabled, the caller must hold Documents_View on the
                // document.
                if (!appGeneralConfig.EnableDocumentValidationInThePublicArea)
                {
                    await ensureCurrentUserHasAccessToDocumentAsync(doc);
                }

                List<DocumentFile>? envelopeFiles = doc.IsEnvelope
                    ? await documentFileRepository.SelectByDocumentIdAndTypeAsync(doc.Id, DocumentFileTypes.EnvelopePart)
                    : null;

                // The public path never grants complete evidences, whatever the caller's role.
                DocumentSignaturesInfoResponse response = new()
                {
                    Document = await getSignaturesInfoAsync(doc, false, offset, maskIdentifier),
                    EnvelopeFiles =
                        envelopeFiles?.ConvertAll(f => mc.ToModel(f))
                };
                // A validation event is recorded only for documents; file and scanner lookups
                // record none.
                await business.SaveEventAsync(doc, ipAddress, ticket, EventTypes.DocumentValidation, flowActionService);

                logger.LogTrace("Finished validating signatures for key {Key} offset {Offset} document {DocumentId}", key, offset, doc.Id);

                return response;
            }

            DocumentFile? file = await documentFileRepository.SelectByKeyAsync(key, ipAddress);
            if (file != null)
            {
                if (!appGeneralConfig.EnableDocumentValidationInThePublicArea)
                {
                    // For an uploaded file, access is checked against its parent document.
                    await ensureCurrentUserHasAccessToDocumentAsync(file.Document);
                }
                DocumentSignaturesInfoResponse response = new()
                {
                    Document = await getSignaturesInfoAsync(file, maskIdentifier)
                };
                return response;
            }

            // With the scanner disabled, a key matching neither a document nor a file is reported
            // as not found right away.
            if (!scannerOptions.Value.IsEnabled())
                throw exception.Api(ErrorCodes.DocumentFileNotFound, new { key });

            var searchResult = await scanService.GetScannedDocumentInfoAsync(key);
            // A scanner match returns only an external validation page URL, with no signature
            // data.
            if (searchResult.Success)
            {
                return new DocumentSignaturesInfoResponse()
                {
                    ExternalValidationPageUrl = searchResult.ValidationUrl,
                };
            }

            throw exception.Api(ErrorCodes.DocumentFileNotFound, new { key });
        }

        private async Task ensureCurrentUserHasAccessToDocumentAsync(Document doc)
        {
            // Without an HTTP context there is no user to check, so the request is refused.
            var claims = httpContextAccessor.HttpContext?.User;
            if (claims == null)
                throw exception.Api(ErrorCodes.ActionNotPermittedInCurrentContext); 
            await authService.RequirePermissionAsync(claims, doc, Permissions.Documents_View);
        }
        
        /// <summary>
        /// Authenticated lookup by id. A document with no CMS storage id fails with
        /// DocumentSignatureNotFound before the permission check, and complete evidences are
        /// granted only to callers with Documents_ViewCompleteEvidences on this document.
        /// </summary>
        public async Task<DocumentSignaturesInfoModel> GetSignaturesInfoAsync(Guid id, ClaimsPrincipal claims)
        {
            var doc = await documentRepository.SelectByIdAsync(id, false, false);

            if (string.IsNullOrEmpty(doc.SignedDocument.CMSStorageId))
            {
                throw exception.Api(ErrorCodes.DocumentSignatureNotFound);
            }

            await authService.RequirePermissionAsync(claims, doc, Permissions.Documents_View);

            DocumentSignaturesInfoModel signaturesInfo = await getSignaturesInfoAsync(doc,
                roleAuthorizationService.HasPermission(claims, Permissions.Documents_ViewCompleteEvidences, doc));

            return signaturesInfo;
        }
    }
}
