using Hangfire;
using Melsano.Pki.Cades;
using Melsano.PdfService.Api;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.QRCode;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Extensions;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;
using Melsano.Signer.Site.Services.Integrations.Pdfs;
using Melsano.Signer.Site.Services.Integrations.Pdfs.Models;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using QRCoder;

using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        public async Task RemoveParticipantSignatureAsync(Document doc, RemoveParticipantSignatureRequest request)
        {
            // Paused documents are rejected before the request is validated or any blob is read.
            if (doc.IsPaused)
                throw exception.Api(ErrorCodes.API_DOCUMENT_IS_PAUSED);

            flowActionService.ValidateNormalizeActionInfo(request);

            // Only documents forced to CAdES have a CMS container whose signatures can be split
            // and merged.
            if (doc.ForceCadesSignature == false)
                throw exception.Api(ErrorCodes.API_DOCUMENT_NOT_SIGNED_WITH_CADES);

            if (string.IsNullOrEmpty(doc.SignedDocument.CMSStorageId))
                throw exception.Api(ErrorCodes.API_DOCUMENT_NOT_SIGNED);

            // At least two flow actions are required; with zero or one, nothing is removed.
            if (doc.FlowActions.Count <= 1)
                throw exception.Api(ErrorCodes.API_DOCUMENT_FLOW_ACTIONS_EMPTY);

            var cmsStream = await blobStorage.GetStreamAsync(BlobStorageFolders.CMS, doc.SignedDocument.CMSStorageId);
            var cmsSigner = CadesSignatureEditor.Open(cmsStream);
            var cmsSignature = cmsSigner.GetSignatureEncoded();
            var signatures = CadesSignatureEditor.SplitSignature(cmsSignature);

            // This is a deferred query. Each consumer re-evaluates it against doc.FlowActions when
            // it enumerates, so it sees the collection as it is at that moment.
            var approvedFlowActions = doc.FlowActions.Where(f => f.Status == ActionStatus.Approved);
            var cadesSignatures = await signatureService.RemoveCadesSignaturesAsync(request, approvedFlowActions, signatures);
            await flowActionService.RemoveFlowActionsAndSignRuleUsersAsync(doc, request, approvedFlowActions);

            // Amount is the signature count before minus after: 5 split out and 3 kept logs 2.
            business.AddEvent(EventTypes.SIGNATURE_REMOVED, doc, $"Signature removed (Identifier: {request.Identifier}, EmailAddress: {request.EmailAddress}, Amount: {signatures.Count - cadesSignatures.Count})");

            var mergedSignature = CadesSignatureEditor.MergeSignatures(cadesSignatures);

            // Database changes are saved before the merged CMS overwrites the stored blob, so a
            // failed save leaves the stored container untouched.
            await dbContext.SaveChangesAsync();

            await blobStorage.PutAsync(BlobStorageFolders.CMS, doc.SignedDocument.CMSStorageId, mergedSignature);
        }

        private void validateMaxSignersPerDocument(List<FlowAction> flowActions, SignatureTypes signatureType)
        {
            // ICP-Brasil signatures are exempt from the signer limit.
            if (flowActions.GetSignersCount() > appGeneralConfig.MaxSignersPerDocument &&
                signatureType != SignatureTypes.ICPBrasil)
            {
                throw exception.Api(ErrorCodes.API_INVALID_SIGNATURE_DOCUMENT_MAX_SIGNERS_EXCEEDED, new { appGeneralConfig.MaxSignersPerDocument });
            }
        }

        /// <summary>
        /// True as soon as a CMS exists, any action is approved, or any rule user has signed or
        /// approved. Otherwise true only if a document mark is ready to stamp or already stamped on
        /// the CMS. Null user or mark collections count as no activity.
        /// </summary>
        private static bool anyParticipantHasActed(Document doc)
        {
            if (doc.SignedDocument?.CMSStorageId == null && 
                !doc.FlowActions.Any(fa => 
                    fa.Status == ActionStatus.Approved ||
                    (fa is SignRule sr && sr.SignRuleUsers != null && sr.SignRuleUsers.Any(u => u.SignatureDate.HasValue)) ||
                    (fa is ApproverRule ar && ar.ApproverRuleUsers != null && ar.ApproverRuleUsers.Any(u => u.ApprovalDate.HasValue))))
            {
                return doc.DocumentMarks != null && doc.DocumentMarks.Any(dm => dm.IsReadyToBeStamped || dm.IsStampedOnCMS);
            }

            return true;
        }

        /// <summary>
        /// Null values are logged as "inherited".
        /// </summary>
        private static string formatOverride(object value) => value?.ToString() ?? "inherited";

        /// <summary>
        /// A single SignaturePosition replaces the whole list. Except for ICP-Brasil, only the
        /// first position is kept: three positions for CAdES become one.
        /// </summary>
        private static void normalizeSignaturePositions(ISignaturePositionRequest request, SignatureTypes signatureType = SignatureTypes.Cades)
        {
            if (request.SignaturePosition != null)
            {
                request.SignaturePositions = new List<DocumentMarkPositionModel>()
                {
                    request.SignaturePosition
                };
            }

            if (signatureType != SignatureTypes.ICPBrasil)
            {
                if (request.SignaturePositions?.Count > 1)
                {
                    request.SignaturePositions = new List< DocumentMarkPositionModel>() { request.SignaturePositions[0] };
                }
            }
        }

        /// <summary>
        /// Reads change-tracker states, so it must run before SaveChangesAsync, which resets them.
        /// Original values give the pre-edit snapshot of each modified entity. Sign rule users are
        /// matched through their SignRule navigation, which must be loaded.
        /// </summary>
        private DocumentEventFlowEditedDetails getFlowEditedDetails(Document doc)
        {
            var entries = dbContext.ChangeTracker.Entries();
            var modifiedEntries = entries.Where(e => e.State == EntityState.Modified);
            var deletedEntries = entries.Where(e => e.State == EntityState.Deleted);

            return new DocumentEventFlowEditedDetails()
            {
                AddedActions = doc.FlowActions.Where(fa => dbContext.Entry(fa).State == EntityState.Added).ToList(),
                AddedObservers = doc.Observers.Where(o => dbContext.Entry(o).State == EntityState.Added).ToList(),
                DeletedActions = deletedEntries
                                    .Where(e => e.Entity is FlowAction entityFa && entityFa.DocumentId == doc.Id)
                                    .ToList()
                                    .ConvertAll(e => e.Entity as FlowAction),
                DeletedObservers = deletedEntries
                                    .Where(e => e.Entity is Observer entityO && entityO.DocumentId == doc.Id)
                                    .ToList()
                                    .ConvertAll(e => e.Entity as Observer),
                EditedActions = modifiedEntries.Where(e => e.Entity is FlowAction entityFa && entityFa.DocumentId == doc.Id)
                                    .ToDictionary(e => e.Entity as FlowAction, e => e.OriginalValues.ToObject() as FlowAction),
                EditedObservers = modifiedEntries.Where(e => e.Entity is Observer entityO && entityO.DocumentId == doc.Id)
                                    .ToDictionary(e => e.Entity as Observer, e => e.OriginalValues.ToObject() as Observer),
                EditedSignRuleUsers = modifiedEntries.Where(e => e.Entity is SignRuleUser entity && entity.SignRule.DocumentId == doc.Id)
                                    .ToDictionary(e => e.Entity as SignRuleUser, e => e.OriginalValues.ToObject() as SignRuleUser)
            };
        }

        private SignatureTypes getDefaultFastSignatureType()
        {
            // With signature types disabled, fast signing has no type; otherwise both CAdES and
            // PAdES are used.
            if (!signatureTypesConfig.Enabled)
                return SignatureTypes.None;

            return SignatureTypes.CadesAndPades;
        }

        /// <summary>
        /// Precedence: an explicit None disables validation even if configuration requires it. Any
        /// other explicit type wins. Otherwise the configured default applies only when every
        /// access must be validated. Null means no validation.
        /// </summary>
        private DocumentAccessValidationType? getDocumentAccessValidationType(Document doc)
        {
            if (doc.AccessValidationType == DocumentAccessValidationType.None)
                return null;

            if (doc.AccessValidationType != null)
                return doc.AccessValidationType;

            if (!documentAccessValidationConfig.RequireForEveryDocumentAccess)
                return null;

            return documentAccessValidationConfig.DefaultValidationType;
        }

        public async Task<DocumentAccessValidationTypeModel> GetDocumentAccessValidationTypeForKeyAsync(string key, string ipAddress)
        {
            if (!documentAccessValidationConfig.Enabled)
                throw exception.Api(ErrorCodes.API_DOCUMENT_ACCESS_NOT_ENABLED);

            var doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
            var accessValidationCodeType = getDocumentAccessValidationType(doc);

            return new DocumentAccessValidationTypeModel()
            {
                Type = accessValidationCodeType
            };
        }

        public async Task<DocumentAccessTicketResponse> GenerateDocumentInfoAccessTicketForAccessCodeAsync(string key, string accessCode, string ipAddress)
        {
            var document = await documentRepository.SelectByKeyAsync(key, ipAddress);
            var accessValidationCodeType = getDocumentAccessValidationType(document);

            // With no validation type, tickets are issued without checking the access code.
            if (accessValidationCodeType != null)
                await ensureDocumentAccessIsValidAsync(accessCode, document, accessValidationCodeType);

            // Generate a limited use ticket to this specific document
            var accessTicket = accessTicketProvider.Issue("/api/v2/documents/keys/" + key + "/signatures");

            // Generate a limited use ticket to this specific document
            var downloadTicket = accessTicketProvider.Issue("/api/documents/keys/" + key + "/ticket");

            // Generate a limited use ticket to file download
            var fileDownloadTicket = accessTicketProvider.Issue("/api/documents/files/keys/" + key + "/ticket");
            var envelopeFilesTickets = new Dictionary<Guid, string>();

            // For envelopes, generate an access ticket
            if (document.IsEnvelope)
            {
                // One ticket per envelope part, keyed by file Id, so each part can be downloaded
                // on its own.
                var envelopeFilesDocumentFile = await documentFileRepository.SelectByDocumentIdAndTypeAsync(document.Id, DocumentFileTypes.EnvelopePart);

                foreach (var ef in envelopeFilesDocumentFile)
                {
                    var envelopeFileTicket = accessTicketProvider.Issue($"/api/documents/keys/{key}/envelope/files/{ef.Id}/ticket");
                    // Dictionary.Add throws if a file Id repeats.
                    envelopeFilesTickets.Add(ef.Id, envelopeFileTicket);
                }
            }

            return new DocumentAccessTicketResponse()
            {
                DocumentAccessInfoTicket = accessTicket,
                DocumentAccessDownloadTicket = downloadTicket,
                DocumentAccessFileDownloadTicket = fileDownloadTicket,
                DocumentAccessEnvelopeFileAccessTickets = envelopeFilesTickets
            };
        }

        private async Task ensureDocumentAccessIsValidAsync(string accessCode,
            Document document, 
            DocumentAccessValidationType? accessValidationCodeType)
        {
            var accessValidationHandler = documentAccessValidationHandlerProvider.GetHandler(accessValidationCodeType);
            if (accessValidationHandler.RequiresAccessCode && string.IsNullOrEmpty(accessCode))
                throw exception.Api(ErrorCodes.API_DOCUMENT_ACCESS_REQUIRES_ACCESS_CODE);

            // Only user agents are passed to the handler; any other agent type validates with
            // null.
            var accessCodeValidatorAgent = business.CurrentAgent?.Type == AgentTypes.User ? business.UserAgent() : null;
            bool isDocumentAccessValid = await accessValidationHandler.ValidateAsync(document, accessCodeValidatorAgent, accessCode);
            if (!isDocumentAccessValid)
                throw exception.Api(accessValidationHandler.RequiresAccessCode ? ErrorCodes.API_DOCUMENT_INVALID_ACCESS_CODE : ErrorCodes.API_DOCUMENT_ACCESS_VALIDATION_FAILED);
        }

        private async Task<User> getOrInitializeUserAsync(Agent agent)
        {
            if (agent == null)
                return null;

            var user = business.UserAgentIfAny();
            // Reuses the current user when it is the same one. Otherwise the business context is
            // re-initialized for the given agent, which changes its current agent.
            if (agent is User agentUser && user?.Id == agentUser.Id)
                return user;

            await business.InitializeAsync(agent, null);

            return business.UserAgent();
        }

        /// <summary>
        /// Positions sent by a signer are refused when the document (or else its organization, or
        /// else the instance) does not let signers position their marks.
        /// </summary>
        public async Task RejectSignerPositionsIfBlockedAsync(Document doc, List<DocumentMarkPositionModel> signaturePositions, List<DocumentMarkPositionModel> signatureInitialsPositions)
        {
            if (signaturePositions?.Any() != true && signatureInitialsPositions?.Any() != true)
                return;

            var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
            if (!subscriptionService.CheckSignerPositioningEnabled(subscription, doc.SignerPositioningEnabled))
                throw exception.Api(ErrorCodes.InvalidDocumentMarkPosition);
        }

        public static string GetPublicSignatureQRCodeImageBase64(string documentKey, string ticket, Uri siteUrl)
        {
            var qrCodeContent = SignerQRCode.CreatePublicSignatureQRCodeV2(siteUrl, documentKey, ticket);

            using var qrGenerator = new QRCodeGenerator();
            // ECC level Q lets the code survive about a quarter of its codewords being damaged.
            using var qrCodeData = qrGenerator.CreateQrCode(qrCodeContent, QRCodeGenerator.ECCLevel.Q);
            using var qrCoder = new Base64QRCode(qrCodeData);

            // Each QR module is drawn 10 pixels wide.
            return qrCoder.GetGraphic(10);
        }

        public async Task<long> GetTotalStorageUsedAsync(Guid subscriptionId)
        {
            var size = await documentRepository.SelectTotalStorageUsedBySubscriptionIdAsync(subscriptionId);

            return size;
        }
        
        /// <summary>
        /// A null profile stays null, and unmapped values (plain PDF, JPEG) also become null.
        /// </summary>
        private static PdfAProfiles? mapPdfAProfile(PdfAProfile? profile)
        {
            if (profile == null)
                return null;
            
            return profile switch
            {
                PdfAProfile.A1A => PdfAProfiles.PdfA1a,
                PdfAProfile.A1B => PdfAProfiles.PdfA1b,
                PdfAProfile.A2A => PdfAProfiles.PdfA2a,
                PdfAProfile.A2B => PdfAProfiles.PdfA2b,
                PdfAProfile.A2U => PdfAProfiles.PdfA2u,
                PdfAProfile.A3A => PdfAProfiles.PdfA3a,
                PdfAProfile.A3B => PdfAProfiles.PdfA3b,
                PdfAProfile.A3U => PdfAProfiles.PdfA3u,
                PdfAProfile.A4 => PdfAProfiles.PdfA4,
                
                _ => null
            };
        }
        
        /// <summary>
        /// Files are converted one at a time, and the output keeps the input order. An empty list
        /// returns an empty list.
        /// </summary>
        private async Task<List<FileUploadModel>> convertFilesToPdfAAsync(List<FileUploadModel> files, PdfAProfiles? profile = null)
        {
            var convertedFiles = new List<FileUploadModel>();
            
            foreach (var file in files)
            {
                var convertedResult = await pdfApiService.ConvertPdfAsync(
                    BlobStorageFolders.Uploads,
                    file.Id.ToString(),
                    BlobStorageFolders.Uploads,
                    profile: profile
                );

                convertedFiles.Add(new FileUploadModel
                {
                    Id = convertedResult.ConvertedBlobId?.ToString() ?? file.Id,
                    ContentType = file.ContentType,
                    DisplayName = file.DisplayName,
                    Key = file.Key,
                    Name = file.Name
                });
            }
            
            return convertedFiles;
        }

        private void enqueueNotification(Notification n)
        {
            jobScheduler.Enqueue(n);
        }

        private DocumentFileModel toDocumentFileModel(DocumentFile df)
        {
            return mc.ToModel(df);
        }
    }
}
