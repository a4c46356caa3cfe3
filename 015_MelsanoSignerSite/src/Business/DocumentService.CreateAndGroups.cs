/*
 * Creates documents, either one request at a time or as a document group, and reads groups back,
 * including issuing one signing link for participants across a group's documents. CreateAsync
 * resolves the organization, permission, folder and tag rules, takes a template-driven or a plain
 * validation path, and hands off to CreateInternalAsync. CreateGroupAsync mixes existing documents
 * with newly created ones inside one database transaction, sharing one notification dictionary
 * across every creation. Jobs, contacts and webhooks run only after that transaction commits.
 * GetGroupModelAsync returns the group's documents in stored order, filtering flow actions through
 * visibleGroupFlowActions.
 */
using Melsano.PgccService;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentGroups;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using static Melsano.Signer.Site.Classes.StringExtensions;


namespace Melsano.Signer.Site.Business;


public partial class DocumentService
{

    public async Task<CreateDocumentsResponse> CreateAsync(CreateDocumentRequest request, ClaimsPrincipal claims)
    {
        var agent = business.CurrentAgent;

        // For an application tied to a subscription, whatever OrganizationId the request carried
        // is replaced by that subscription.
        if (agent is Application app && app.SubscriptionId.HasValue)
        {
            request.OrganizationId = app.SubscriptionId;
        }

        // The root permission check runs before any folder lookup, validation or document
        // creation.
        await requireRootPermissionIfUserAsync(claims, Permissions.CreateDocument);

        // A NewFolderName in the request is passed along so the document can go into a newly named
        // folder instead of FolderId.
        var (sub, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

        // Tag and folder requirements of the subscription are enforced here, and the request's
        // Overrides are passed to both checks.
        await validateTagRequirementAsync(sub, request.Tags, request.Overrides);
        validateFolderRequirement(sub, folder, request.Overrides);

        //new validations to Create Document by Template
        Template? template = null;
        Dictionary<string, List<TemplateFieldValueDto>>? fileFieldValuesDictionary = null;

        // Template path: load the template, require UseTemplate on it, merge its predefined
        // recipients into request.FlowActions, then collect the per-file field values passed on to
        // creation.
        if (request.TemplateId.HasValue)
        {
            template = await templateRepository.SelectByIdAsync(request.TemplateId.Value, false, true);

            await authService.RequirePermissionAsync(claims, template, Permissions.UseTemplate);

            templateValidationService.LoadAndValidateFlowPostdefinedRecipients(request.FlowActions, template);

            fileFieldValuesDictionary = await loadAndValidateTemplateDataToCreateDocumentAsync("TemplateFieldValues", template, request, sub.Id);

        }
        else
        {
            // Without a template, only the generic creation checks run.
            await validateCreateDocumentAsync(request, sub.Id);
        }

        // EnvelopeName is dropped unless IsEnvelope is set, even if the caller supplied one.
        var envelopeName = request.IsEnvelope ? request.EnvelopeName : null;

        // No notification dictionary is passed here, unlike the group path, where one shared
        // dictionary collects notifications for all documents.
        var resp = await CreateInternalAsync(request, request.Files, request.XmlNamespaces, sub, folder, agent, null, request.AreFilesScanned, request.Attachments, null, envelopeName, true, request.ParticipantsDataFile, template, fileFieldValuesDictionary, true);

        // The template's created counter is bumped only after CreateInternalAsync returns, so a
        // failed creation leaves it unchanged.
        if (template != null)
            await templateService.UpdateTotalCreatedAsync(request.TemplateId!.Value);
        addFlowParticipantsAsContacts(request.FlowActions, request.Observers);

        return resp;
    }


    public async Task<CreateDocumentGroupResponse> CreateGroupAsync(CreateDocumentGroupRequest request, ClaimsPrincipal claims)
    {
        var agent = business.CurrentAgent;
        if (agent is Application app && app.SubscriptionId.HasValue)
        {
            request.OrganizationId = app.SubscriptionId;
        }

        await requireRootPermissionIfUserAsync(claims, Permissions.CreateDocument);

        // Only the subscription is validated up front; each new document resolves its own folder
        // inside the loop.
        var sub = await subscriptionService.ValidateAddDocumentAsync(request.OrganizationId, claims);

        await validateCreateDocumentGroupAsync(request, sub, claims);

        // Blank name or description is stored as null.
        var group = documentGroupRepository.Create(sub.Id, request.Name.TrimToNull(), request.Description.TrimToNull());

        // Every CreateInternalAsync call in the loop adds to this dictionary, keyed by recipient,
        // and it is turned into notifications once after the loop.
        var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();

        var results = new List<CreateDocumentGroupDocumentResult>();
        // Remembers each new request with its folder and resulting ids, for the jobs that run
        // after commit.
        var created = new List<(CreateDocumentRequest Document, Folder Folder, List<Guid> DocumentIds)>();

        List<Notification> notifications;

        // Group rows, documents and notifications are written in one transaction, so a failure on
        // any document rolls back the whole group.
        await using (var transaction = await dbContext.Database.BeginTransactionAsync())
        {
            for (int i = 0; i < request.Documents.Count; i++)
            {
                var model = request.Documents[i];

                // An existing document is linked at the next position and marked IsExisting; it
                // carries no upload or attachment data.
                if (model.DocumentId.HasValue)
                {
                    documentGroupRepository.AddDocument(group, model.DocumentId.Value, results.Count);

                    results.Add(new CreateDocumentGroupDocumentResult
                    {
                        Index = i,
                        DocumentId = model.DocumentId.Value,
                        IsExisting = true
                    });

                    continue;
                }

                var document = model.Document;

                var folder = await folderService.GetOrCreateFolderToAddDocAsync(sub, document.FolderId, claims, document.NewFolderName, false);
                validateFolderRequirement(sub, folder, document.Overrides);

                // One request may yield several documents. For Documents [existing A, new B
                // yielding two], A sits at position 0 and B's documents at 1 and 2, both with
                // Index 1.
                var resp = await CreateInternalAsync(document, document.Files, document.XmlNamespaces, sub, folder, agent, null, document.AreFilesScanned, document.Attachments, notificationDict, document.IsEnvelope ? document.EnvelopeName : null, false, document.ParticipantsDataFile, null, null, false);

                foreach (var docResult in resp.Results)
                {
                    documentGroupRepository.AddDocument(group, docResult.DocumentId, results.Count);

                    results.Add(new CreateDocumentGroupDocumentResult
                    {
                        Index = i,
                        DocumentId = docResult.DocumentId,
                        UploadId = docResult.UploadId,
                        Attachments = docResult.Attachments,
                        MissingAnchors = docResult.MissingAnchors
                    });
                }

                created.Add((document, folder, resp.Results.ConvertAll(r => r.DocumentId)));
            }

            // The group and new documents are saved first, because the repository query below
            // reads from the database and would not see unsaved entities.
            await dbContext.SaveChangesAsync();

            notifications = new List<Notification>();

            if (centralizedLinkConfig.Enabled)
            {
                // New documents are silenced by their request's DisablePendingActionNotifications
                // flag; existing documents, below, by their stored DisableNotifications.
                var silencedDocumentIds = created.Where(c => c.Document.DisablePendingActionNotifications).SelectMany(c => c.DocumentIds).ToHashSet();

                var existingDocumentIds = results.Where(r => r.IsExisting).Select(r => r.DocumentId).ToHashSet();

                var groupDocumentIds = results.ConvertAll(r => r.DocumentId.Value);

                var groupDocuments = await documentRepository.SelectByIdsAsync(groupDocumentIds);
                // The filtered documents are put back into group order before centralized
                // notifications are built.
                var documents = groupDocuments.Where(d => existingDocumentIds.Contains(d.Id) ? !d.DisableNotifications : !silencedDocumentIds.Contains(d.Id)).OrderBy(d => groupDocumentIds.IndexOf(d.Id)).ToList();

                notifications.AddRange(await notificationService.CreateCentralizedOperatorGroupNotificationsAsync(group, documents, agent));
            }

            notifications.AddRange(await notificationService.CreateNotificationsAsync(notificationDict.ToList(), false, false));

            // Notification transactions are recorded inside the same database transaction as the
            // notifications.
            await notificationService.CreateNotificationTransactionsAsync(transactionService, sub, notifications, agent);

            await dbContext.SaveChangesAsync();
            await transaction.CommitAsync();
        }

        // Jobs are enqueued only after commit, so they never refer to rolled-back data.
        notifications.ForEach(n => jobScheduler.Enqueue(n));

        foreach (var createDocumentsInfo in created)
        {
            var (document, folder, documentIds) = createDocumentsInfo;

            enqueueUsersAccessJob(document, folder, documentIds);

            // An expiration job is scheduled only for requests that set ExpirationDate.
            if (document.ExpirationDate != null)
                await scheduleExpireDocumentsJobAsync(documentIds, getExpirationDate(document.ExpirationDate.Value.DateTime));

            addFlowParticipantsAsContacts(document.FlowActions, document.Observers);
        }

        var createdDocumentIds = created.SelectMany(c => c.DocumentIds).ToList();
        // Linking existing documents alone raises no created webhook; only newly created ids
        // count.
        if (createdDocumentIds.Count > 0 && await webhookService.HasWebhooksAsync(sub))
        {
            await enqueueDocumentsCreatedWebhookJobAsync(createdDocumentIds, sub);
        }

        return new CreateDocumentGroupResponse
        {
            Id = group.Id,
            Name = group.Name,
            Description = group.Description,
            Documents = results
        };
    }


    public async Task<DocumentGroupModel> GetGroupModelAsync(Guid id, ClaimsPrincipal claims)
    {
        var group = await documentGroupRepository.SelectByIdAsync(id) ?? throw exception.Api(ErrorCodes.DocumentGroupNotFound, new { id });

        // Document ids are fetched scoped to the group's own subscription.
        var documentIds = await documentGroupRepository.SelectDocumentIdsAsync(group.Id, group.SubscriptionId);

        var unorderedDocuments = await documentRepository.SelectByIdsAsync(documentIds);
        // The repository result is reordered to match the stored group order.
        var documents = unorderedDocuments.OrderBy(d => documentIds.IndexOf(d.Id)).ToList();

        var context = claims.GetAgentId();

        // A group whose documents all fail to load is reported as not found rather than returned
        // empty.
        exception.Assert(documents.Count > 0, ErrorCodes.DocumentGroupNotFound, new { id });

        // Lacking View on any single document fails the whole request.
        foreach (var document in documents)
        {
            await authService.RequirePermissionAsync(claims, document, Permissions.View);
        }

        return new DocumentGroupModel
        {
            Id = group.Id,
            Name = group.Name,
            Description = group.Description,
            CreationDate = group.CreationDate,
            Documents = documents.ConvertAll(d => new DocumentGroupDocumentModel
            {
                Id = d.Id,
                Key = d.Key,
                Name = d.Name,
                IsEnvelope = d.IsEnvelope,
                Status = d.Status,
                CreationDate = d.CreationDate,
                FlowActions = visibleGroupFlowActions(d, context, claims).ConvertAll(fa => mc.ToModel(fa, null))
            })
        };

    }


    /// <summary>
    /// Returns every flow action when the hiding setting is off or the caller has Update on the
    /// document; otherwise only the flow action the caller is assigned to.
    /// </summary>
    private List<FlowAction> visibleGroupFlowActions(Document document, Guid? agentId, ClaimsPrincipal claims)
    {
        if (!appGeneralConfig.HideParticipantsListAndOrderOfActionsForNonManagers || roleAuthorizationService.HasPermission(claims, Permissions.Update, document))
        {
            return document.FlowActions;
        }

        var meAsDocumentUser = document.DocumentUsers.FirstOrDefault(du => du.UserId == agentId);
        // SignerId wins over SignRuleId; when the caller is not a document user, both are null.
        var pendingFlowActionId = meAsDocumentUser?.SignerId ?? meAsDocumentUser?.SignRuleId;

        return document.FlowActions.FindAll(fa => fa.Id == pendingFlowActionId);
    }


    public async Task<CentralizedLinkResponse> GetGroupCentralizedLinkAsync(Guid id, DocumentGroupCentralizedLinkRequest request, ClaimsPrincipal claims)
    {
        // The centralized link feature must be enabled before anything is loaded.
        exception.Assert(centralizedLinkConfig.Enabled, ErrorCodes.CentralizedLinkNotEnabled);

        var group = await documentGroupRepository.SelectByIdAsync(id) ?? throw exception.Api(ErrorCodes.DocumentGroupNotFound, new { id });

        // A null or empty participant list is rejected with the participant-not-found code.
        exception.Assert((request.Participants is not null) && (request.Participants.Count > 0), ErrorCodes.CentralizedLinkTicketParticipantNotFound);

        var groupDocumentIds = (await documentGroupRepository.SelectDocumentIdsAsync(group.Id, group.SubscriptionId)).ToHashSet();

        var ticketParticipants = new List<Site.Classes.Dto.FlowActionDto.CentralizedGroupTicketParticipant>();
        var documents = new List<Document>();

        // Participants are grouped per document, so each document is loaded, permission-checked
        // and resolved once.
        foreach (var documentParticipants in request.Participants.GroupBy(p => p.DocumentId))
        {
            // A participant naming a document outside this group fails the whole request.
            exception.Assert(groupDocumentIds.Contains(documentParticipants.Key), ErrorCodes.CentralizedLinkTicketParticipantNotFound, new { DocumentId = documentParticipants.Key });

            var document = await documentRepository.SelectByIdAsync(documentParticipants.Key);

            await authService.RequirePermissionAsync(claims, document, Permissions.AccessCentralizedLink);

            var participants = await flowActionService.ResolveCentralizedLinkParticipantsAsync(document, documentParticipants);

            ticketParticipants.AddRange(participants.Select(p => new Site.Classes.Dto.FlowActionDto.CentralizedGroupTicketParticipant
            {
                DocumentId = document.Id,
                FlowActionId = p.FlowAction.Id,
                RuleUserId = p.RuleUserId
            }));

            documents.Add(document);
        }

        // One ticket covers the participants of all listed documents and records the acting user
        // or application.
        var ticket = await flowActionTicketProvider.IssueCentralizedGroupLinkTicketAsync(group.Id, ticketParticipants, business.AgentUserIdIfAny(), business.AgentApplicationIdIfAny());

        foreach (var document in documents)
        {
            // One event is recorded per document; they are persisted by the SaveChangesAsync that
            // follows.
            business.AddEvent(EventTypes.DocumentCentralizedGroupUrlGeneratedViaApi, document, $"document group single link: {group.Id}");
        }

        await dbContext.SaveChangesAsync();

        return new CentralizedLinkResponse { Url = mailFormatter.GetCentralizedGroupSignatureUri(ticket).AbsoluteUri };
    }

}
