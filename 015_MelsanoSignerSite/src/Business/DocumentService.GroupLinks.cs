/*
 * Validates requests that create document groups and turns centralized group-link tickets into
 * signing tickets for one action or for a batch. A centralized ticket is decoded into a group.
 * selectGroupLinkParticipantsAsync then loads the group's non-deleted documents in group order and
 * keeps the participants the group's Filter returns. The resolvers pick the caller's entries,
 * check that they may act and issue a new ticket. When recordUse is set, they also log a link-used
 * event for each covered action and save. GetGroupLinkTicketAsync takes the single-action path
 * when a flow action id is given and the batch path otherwise. GetGroupCentralizedInfoAsync
 * summarizes the link's documents and actions for each participant user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentGroups;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Collects every problem under a key that names the entry's path, so all errors are
        /// reported together. It then replaces the business layer's model errors with them and
        /// calls EnsureValidModel.
        /// </summary>
        private async Task validateCreateDocumentGroupAsync(CreateDocumentGroupRequest request, Subscription sub, ClaimsPrincipal claims)
        {
            // A null list becomes empty, so the count check and the loop still run, and an empty
            // list gets the "At least one document" error.
            request.Documents ??= [];
            var errors = new Dictionary<string, List<string>>();
            // The message list for a key is created on first use, so several messages can build up
            // under one key such as "Documents[2].DocumentId".
            Action<string, string> addError = (key, message) =>
            {
                if (!errors.TryGetValue(key, out var messages))
                    errors[key] = messages = [];
                messages.Add(message);
            };

            if (request.Documents.Count == 0)
                addError("Documents", "At least one document is required.");

            // Only entries carrying a DocumentId are fetched, deduplicated, in one query. Ids with
            // no match are simply absent from the dictionary and are reported later as not found.
            var documents = await documentRepository.SelectByIdsAsync(
                [.. request.Documents.Where(e => e.DocumentId.HasValue).Select(e => e.DocumentId.Value).Distinct()], false);
            var existingDocuments = documents.ToSafeDictionary(d => d.Id);
            HashSet<Guid> existingIds = [];
            HashSet<string> uploadIds = [];

            for (var e = 0; e < request.Documents.Count; ++e)
            {
                var entry = request.Documents[e];
                // Gives keys such as "Documents[0]", then extended with ".DocumentId" or
                // ".Document".
                var keyPrefix = $"{nameof(CreateDocumentGroupRequest.Documents)}[{e}]";
                // Enforces exactly one of the two. The comparison is true when both are set and
                // when neither is set, and a null entry fails too.
                if (entry == null || entry.DocumentId.HasValue == (entry.Document != null))
                    addError(keyPrefix, "Each entry must have either a DocumentId or a Document.");
                else if (entry.DocumentId.HasValue)
                    await validateExistingGroupDocumentAsync(keyPrefix + $".{nameof(entry.DocumentId)}", entry.DocumentId.Value,
                        existingDocuments, existingIds, sub, claims, addError);
                else
                    await validateNewGroupDocumentAsync(keyPrefix + $".{nameof(entry.Document)}", entry.Document, uploadIds, sub, addError);
            }

            // Old errors are cleared first so that only this request's errors are added before the
            // validity check.
            business.ClearModelErrors();
            foreach (var error in errors)
                error.Value.ForEach(message => business.AddModelError(error.Key, message));
            business.EnsureValidModel();
        }

        /// <summary>
        /// Checks run in order: repeat, existence, pending status, then permission. Each failure
        /// returns early, so an entry reports at most one message. An id is recorded before the
        /// existence check, so a second occurrence of an unknown id is reported as repeated, not as
        /// not found.
        /// </summary>
        private async Task validateExistingGroupDocumentAsync(string key, Guid documentId, Dictionary<Guid, Document> existingDocuments,
            HashSet<Guid> existingIds, Subscription sub, ClaimsPrincipal claims, Action<string, string> addError)
        {
            if (!existingIds.Add(documentId))
            {
                addError(key, $"The document {documentId} is repeated.");
                return;
            }

            // Documents of another subscription, and deleted ones, get the same not-found message
            // as ids that do not exist.
            if (!existingDocuments.TryGetValue(documentId, out var document) || document.SubscriptionId != sub.Id || document.IsDeleted)
            {
                addError(key, $"The document {documentId} was not found.");
                return;
            }

            if (document.Status != DocumentStatus.Pending)
            {
                addError(key, $"The document {documentId} is not pending.");
                return;
            }

            // The permission is requested only for entries that passed every check above.
            await this.authService.RequirePermissionAsync(claims, document, Permissions.Archive);
        }

        /// <summary>
        /// Resolves a centralized group ticket to a participant ticket. Use
        /// <see cref="ResolveGroupLinkBatchTicketAsync"/> for the batch-sign flow.
        /// </summary>
        public async Task<string> ResolveGroupLinkTicketAsync(string ticket, Guid? userId, Guid? flowActionId,
            string documentKey = null, bool recordUse = true)
        {
            if (!this.flowActionTicketProvider.IsCentralizedGroupTicket(ticket))
                return ticket; // not a group ticket: returned unchanged
            // This path requires both userId and flowActionId; only the issued participant ticket
            // is returned from the resolved tuple.
            return (await resolveGroupLinkParticipantAsync(ticket, userId, flowActionId, documentKey, recordUse)).participantTicket;
        }

        public async Task<DocumentGroupCentralizedTicketResponse> GetGroupLinkTicketAsync(DocumentGroupCentralizedTicketRequest request)
        {
            // Unlike the resolvers, this endpoint does not pass other tickets through: anything
            // that is not a centralized group ticket fails with RECIPIENT_NOT_FOUND.
            this.exception.Assert(this.flowActionTicketProvider.IsCentralizedGroupTicket(request.Ticket),
                Melsano.Signer.Api.ErrorCodes.RECIPIENT_NOT_FOUND);
            if (request.FlowActionId.HasValue)
            {
                var (document, participant, participantTicket) = await resolveGroupLinkParticipantAsync(
                    request.Ticket, request.UserId, request.FlowActionId, allowActed: true);
                var uri = participant.IsApproval
                    ? this.mailFormatter.GetPublicApprovalUri(document.Key, participantTicket)
                    : this.mailFormatter.GetPublicSignatureUri(document.Key, participantTicket);
                return new DocumentGroupCentralizedTicketResponse
                {
                    Ticket = participantTicket,
                    Url = uri.AbsoluteUri,
                };
            }

            var batchTicket = await this.ResolveGroupLinkBatchTicketAsync(request.Ticket, request.UserId);
            // The batch ticket is placed in the "ticket" query parameter of the public batch-sign
            // page, built from the site URI.
            var batchSignUrl = this.appGeneralConfig.GetPublicBatchSignUri(this.generalConfig.Value.GetSiteUri())
                .AddOrSetQueryParam("ticket", batchTicket);
            return new DocumentGroupCentralizedTicketResponse
            {
                Ticket = batchTicket,
                Url = batchSignUrl.AbsoluteUri,
            };
        }

        private async Task<(Document document, DocumentParticipant participant, string participantTicket)> resolveGroupLinkParticipantAsync(
            string ticket, Guid? userId, Guid? flowActionId, string documentKey = null,
            bool recordUse = true, bool allowActed = false)
        {
            // Both ids are required; a missing one fails with the same error as an unmatched
            // participant.
            this.exception.Assert(userId != null && flowActionId != null, Melsano.Signer.Api.ErrorCodes.DOCUMENT_SIGNER_NOT_FOUND);
            var group = await this.flowActionTicketProvider.DecodeCentralizedGroupAsync(ticket);
            var links = await selectGroupLinkParticipantsAsync(group);
            // When nothing matches, FirstOrDefault yields a tuple of nulls, which the participant
            // check below rejects. When documentKey is given, only the first match is compared
            // with it, and a different key fails the call.
            var (document, participant) = links.FirstOrDefault(p =>
                p.participant.User.Id == userId && p.participant.FlowAction.Id == flowActionId);
            this.exception.Assert(participant != null &&
                (documentKey == null || document.Key == documentKey),
                Melsano.Signer.Api.ErrorCodes.DOCUMENT_SIGNER_NOT_FOUND);

            // The setting is read from the subscription of the matched document.
            var requireDigitalSignature = await this.settingService
                .ResolveCentralizedLinkRequiresDigitalSignatureAsync(document.SubscriptionId);
            // When allowed, participants that already acted skip the validation.
            if (!allowActed || !hasActed(participant))
                validateCentralizedParticipantCanAct(document, participant, requireDigitalSignature);

            var participantTicket = await this.flowActionTicketProvider
                .IssueCentralizedGroupParticipantTicketAsync(participant, document.Id, group,
                    digitalSignatureOnly: requireDigitalSignature && !participant.IsApproval);
            if (recordUse)
            {
                // The event and the save happen only when recordUse is set, so callers can resolve
                // a ticket without logging its use.
                addGroupLinkUsedEvent(document, participant, group);
                await this.dbContext.SaveChangesAsync();
            }
            return (document, participant, participantTicket);
        }

        /// <summary>
        /// Resolves a centralized group ticket to a batch ticket covering the
        /// user's pending actions. Other tickets are returned unchanged.
        /// </summary>
        /// <param name="forceGenerate">The ticket is generated even where digital signatures are required over an
        /// action signed electronically (a certificate signature batch signs them all with a certificate).</param>
        public async Task<string> ResolveGroupLinkBatchTicketAsync(string ticket, Guid? userId, bool recordUse = true, bool forceGenerate = false)
        {
            if (!this.flowActionTicketProvider.IsCentralizedGroupTicket(ticket))
                return ticket;

            this.exception.Assert(userId != null, Melsano.Signer.Api.ErrorCodes.DOCUMENT_SIGNER_NOT_FOUND);
            var group = await this.flowActionTicketProvider.DecodeCentralizedGroupAsync(ticket);
            var links = await selectGroupLinkParticipantsAsync(group);
            // Takes all of the user's actions across the group's documents. For example, a user
            // with three actions, two of them pending, gets a batch covering those two. With no
            // actions the call fails as not found, and with none pending it fails as already
            // signed.
            var participants = links.FindAll(p => p.participant.User.Id == userId);
            this.exception.Assert(participants.Count > 0, Melsano.Signer.Api.ErrorCodes.DOCUMENT_SIGNER_NOT_FOUND);
            var pending = participants.FindAll(p => isGroupLinkActionPending(p.document, p.participant));
            this.exception.Assert(pending.Count > 0, Melsano.Signer.Api.ErrorCodes.DOCUMENT_ALREADY_SIGNED);
            // The setting is taken from the first pending document's subscription and applies to
            // the whole batch.
            var requiresDigitalSignature = await this.settingService
                .ResolveCentralizedLinkRequiresDigitalSignatureAsync(pending[0].document.SubscriptionId);
            // When digital signature is required, a single pending action that needs an electronic
            // signature rejects the entire batch, unless the ticket is forced.
            this.exception.Assert(forceGenerate || !requiresDigitalSignature ||
                pending.TrueForAll(p => !requiresElectronicSignature(p.document, p.participant.FlowAction)),
                Melsano.Signer.Api.ErrorCodes.NOT_ALLOWED_ACTION);

            // Each pending action becomes a ticket entry of document id, flow action id and rule
            // user id.
            var logicalActions = pending.ConvertAll(p =>
                new FlowActionDto.TicketAction(p.document.Id, p.participant.FlowAction.Id, p.participant.RuleUserId));
            var batchTicket = await this.flowActionTicketProvider
                .IssueCentralizedGroupBatchTicketAsync(group, userId.Value, logicalActions,
                    requiresDigitalSignature);
            if (recordUse)
            {
                // One event is added for each action in the batch, followed by a single save.
                foreach (var (document, participant) in pending)
                    addGroupLinkUsedEvent(document, participant, group);
                await this.dbContext.SaveChangesAsync();
            }
            return batchTicket;
        }

        private void addGroupLinkUsedEvent(Document document, DocumentParticipant participant,
            FlowActionDto.CentralizedGroupFlowActionTicketDto group)
        {
            // Single links are logged as such; other group links also record the recipient email
            // as the operator.
            var mode = group.IsSingleLink ? "document group single link" : $"operator: {group.RecipientEmail} | document group link";
            this.business.AddEvent(EventTypes.ExternalLinkUsed, document,
                $"participant: {this.socialNameFormatter.GetDisplayName(participant.User)} | {mode}: {group.DocumentGroupId}");
        }

        private async Task<List<(Document document, DocumentParticipant participant)>> selectGroupLinkParticipantsAsync(
            FlowActionDto.CentralizedGroupFlowActionTicketDto group)
        {
            var groupDocumentIds = await this.documentGroupRepository.SelectDocumentIdsAsync(group.DocumentGroupId);
            // A single link loads only the documents its own participants reference. Those are
            // still intersected with the group's current ids, so documents no longer in the group
            // drop out. Results follow the group's order: with group [A, B, C] and a link naming C
            // and A, the result is A then C.
            var documentIds = group.IsSingleLink
                ? [.. group.Participants.Select(p => p.DocumentId).Distinct()]
                : groupDocumentIds;
            var documents = (await this.documentRepository.SelectByIdsAsync(documentIds, true))
                .Where(d => !d.IsDeleted && groupDocumentIds.Contains(d.Id))
                .OrderBy(d => groupDocumentIds.IndexOf(d.Id));
            // The group's Filter decides which participants of each document belong to this link,
            // and each one is paired with its document.
            return [.. documents.SelectMany(d => group.Filter(d.Id, DocumentParticipant.Of(d)).Select(p => (document: d, participant: p)))];
        }

        private static bool isGroupLinkActionPending(Document document, DocumentParticipant participant)
            => document.Status == DocumentStatus.Pending && participant.Status == ActionStatus.Pending;

        public async Task<DocumentGroupCentralizedSigningInfoModel> GetGroupCentralizedInfoAsync(string ticket)
        {
            var group = await this.flowActionTicketProvider.DecodeCentralizedGroupAsync(ticket);
            // An expired ticket returns a model flagged as expired without any further lookups.
            if (group.IsExpired)
                return new DocumentGroupCentralizedSigningInfoModel { IsTicketExpired = true };

            var documentGroup = await this.documentGroupRepository.SelectByIdAsync(group.DocumentGroupId)
                ?? throw this.exception.Api(Melsano.Signer.Api.ErrorCodes.DOCUMENT_GROUP_NOT_FOUND);
            var linkParticipants = await selectGroupLinkParticipantsAsync(group);
            this.exception.Assert(linkParticipants.Count > 0, Melsano.Signer.Api.ErrorCodes.RECIPIENT_NOT_FOUND);

            // One model is built per user id, with name and identifier taken from that user's
            // first entry. The actions keep the group's document order.
            var participantModels = linkParticipants
                .GroupBy(p => p.participant.User.Id)
                .Select(g => new DocumentGroupCentralizedParticipantModel
                {
                    UserId = g.Key,
                    Name = this.socialNameFormatter.GetDisplayName(g.First().participant.User),
                    Identifier = g.First().participant.User.Identifier,
                    PendingCount = g.Count(p => isGroupLinkActionPending(p.document, p.participant)),
                    Actions = [.. g.Select(p => new DocumentGroupCentralizedActionModel
                    {
                        DocumentId = p.document.Id,
                        FlowActionId = p.participant.FlowAction.Id,
                        RuleUserId = p.participant.RuleUserId,
                        Type = p.participant.Type,
                        Step = p.participant.FlowAction.Step,
                        Status = p.participant.Status,
                        ConcludedByAnotherRuleUser = p.participant.ConcludedByAnotherRuleUser,
                        RequiresElectronicSignature = requiresElectronicSignature(p.document, p.participant.FlowAction),
                    })],
                })
                .ToList();

            // Here the setting comes from the document group's subscription, while the resolvers
            // read it from a document's subscription.
            var requireDigitalSignature = await this.settingService
                .ResolveCentralizedLinkRequiresDigitalSignatureAsync(documentGroup.SubscriptionId);
            return new DocumentGroupCentralizedSigningInfoModel
            {
                DigitalSignatureOnly = requireDigitalSignature,
                GroupName = documentGroup.Name,
                Documents = [.. linkParticipants.Select(p => p.document).Distinct().Select(d =>
                    new DocumentGroupCentralizedDocumentModel
                    {
                        Id = d.Id,
                        Key = d.Key,
                        Name = d.Name,
                        MimeType = d.MimeType,
                        IsEnvelope = d.IsEnvelope,
                        Status = d.Status,
                        IsPaused = d.IsPaused,
                    })],
                Participants = participantModels,
                CompletedCount = linkParticipants.Count(p => p.participant.Status == ActionStatus.Done),
                TotalCount = linkParticipants.Count,
            };
        }
    }
}
