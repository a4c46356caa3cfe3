/*
 * Edits a document's signing flow, updates its notified emails and lists documents, including
 * documents that can be recovered. EditFlowAsync first runs guards that throw before anything
 * changes. It then removes, updates, validates and adds flow actions and observers, renumbers
 * steps, chooses the pending step and reschedules reminders. Last, it records an event, saves and
 * enqueues background jobs. Listing picks a repository query by the current agent, and the
 * recovery methods build subscription scopes from the two restore permissions.
 */
using System.Security.Claims;
using System.Xml.Serialization;
using Hangfire;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Site;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Guards come first, so a rejected request changes nothing. The later steps depend on order:
    /// removals happen before updates, validation comes before participants are created, steps are
    /// renumbered before a pending step is chosen, and saving comes before jobs are enqueued.
    /// </summary>
    public async Task<DocumentFlowEditResponse> EditFlowAsync(Document doc, DocumentFlowEditRequest request,
        bool acceptFootnoteVisualRepresentation = false)
    {
        if (doc.IsPaused)
        {
            throw exception.Api(ErrorCodes.ApiDocumentPauseForbidden);
        }
        
        var response = new DocumentFlowEditResponse();

        if (validationStampConfig.Value.Enabled)
        {
            // With the simplified manifest enabled, a flow may be edited only when EnableEditFlow
            // is set, and even then no actions may be added or deleted.
            if (validationStampConfig.Value.AddSimplifiedManifest)
            {
                var hasDeletedActions = request.DeletedFlowActionIds is { Count: > 0 };
                var hasAddedActions = request.AddedFlowActions is { Count: > 0 };

                if (!validationStampConfig.Value.EnableEditFlow ||
                    hasDeletedActions ||
                    hasAddedActions)
                {
                    throw exception.Api(ErrorCodes.DownloadDocumentManifestDetailErrorCode);
                }
            }
        }

        if (doc.NotaryType != null)
        {
            throw exception.Api(ErrorCodes.ApiCannotEditFlowAfterNotaryStamping);
        }

        var documentFlowIsConcluded = doc.IsFlowConcluded;

        // A concluded flow stays editable only while DisableConcludedFlowEdit is off and the
        // signature type is not Manifest.
        if ((appGeneralConfig.DisableConcludedFlowEdit || doc.SignatureType == SignatureTypes.Manifest) &&
            documentFlowIsConcluded)
        {
            throw exception.Api(ErrorCodes.ApiDocCanceledOrFinished);
        }

        if (doc.IsCanceled)
        {
            throw exception.Api(ErrorCodes.DocumentCanceled);
        }

        if (doc.IsExpired)
        {
            throw exception.Api(ErrorCodes.DocumentDeadlineAlreadyExceeded);
        }

        if (doc.IsRefused)
        {
            throw exception.Api(ErrorCodes.ApiDocCannotBeRefusedNotEditable);
        }

        if (doc.Type.IsHealthType())
        {
            throw exception.Api(ErrorCodes.HealthDocumentCannotBeChanged,
                new
                {
                    doc.Type
                });
        }

        // After the flow has concluded, observers can change only in a request that also adds
        // actions.
        if (documentFlowIsConcluded && !request.AddedFlowActions.Any())
        {
            if (request.EditedObservers.Any() || request.DeletedObserverIds.Any() ||
                request.AddedObservers.Any())
            {
                throw exception.Api(ErrorCodes.ApiCannotEditObserversAfterFlowConcluded);
            }
        }

        observerService.RemoveDocumentObservers(doc, request.DeletedObserverIds);

        // Read before any action is deleted, so it keeps the step that was pending at the start.
        // It stays null when no action was pending.
        var pendingStep = doc.FlowActions
            .FirstOrDefault(fa => fa.Status == ActionStatus.Pending)
            ?.Step;
        await flowActionService.RemoveDocumentActionsAsync(doc, request.DeletedFlowActionIds);

        // Computed after deletions but before edits, and passed to ValidateEditFlowActionsAsync.
        var flowActionIdsRequiringDatavalid = FlowActionService.GetFlowActionIdsRequiringDatavalid(doc.FlowActions);

        // Taken before edits and additions, and compared later by ValidateOperatorsAsync.
        var operatorStatesBeforeEdit = DocumentParticipant.SnapshotOperatorStates(doc);

        var rectifiedParticipants =
            await flowActionService.UpdateActionsAsync(doc, pendingStep, request.EditedFlowActions);
        documentUserService.UpdateDocumentUsersWithFlowAction(doc, doc.CreatedBy);

        rectifiedParticipants.AddRange(await observerService.UpdateObserversAsync(doc, request.EditedObservers));

        // Online validation applies only to XML documents that are not forced to a CAdES
        // signature.
        var validateOnline = !doc.ForceCadesSignature &&
                             Constants.MimeTypes.Xml.Contains(doc.MimeType);
        await flowActionService.ValidateFlowActionsAsync(request.AddedFlowActions, request.AddedObservers,
            validateOnline, doc.Type, pendingStep, signatureType: doc.SignatureType,
            securityContextId: doc.SecurityContextId, subscriptionId: doc.SubscriptionId);
        await flowActionService.ValidateEditFlowActionsAsync(request.EditedFlowActions, doc.FlowActions,
            signatureType: doc.SignatureType, securityContextId: doc.SecurityContextId, subscriptionId: doc.SubscriptionId,
            flowActionIdsRequiringDatavalid: flowActionIdsRequiringDatavalid);

        // Runs after both validation passes and before any participant user is found or created or
        // any action is added.
        business.EnsureValidModel();

        var agent = business.CurrentAgent;

        var usersDict = await flowActionService.FindOrCreateParticipantsUserAsync(request.AddedFlowActions,
            request.AddedObservers, doc.Subscription);

        rectifiedParticipants.AddRange(await rectifyParticipantsByUserAsync(request.AddedFlowActions,
            request.AddedObservers, usersDict));

        // Scanned documents get no anchored marks. Anchors that are not found are returned in the
        // response.
        var missingAnchors = doc.IsScanned
            ? new List<string>()
            : await anchoredMarkService.AddAnchoredMarksAsync(doc, request.AddedFlowActions, null);

        // These ids let new actions be told apart from pre-existing ones when telrivik step
        // exclusivity is checked.
        var preExistingActionIds = doc.FlowActions.Select(fa => fa.Id).ToHashSet();

        flowActionService.AddActions(
            doc,
            request.AddedFlowActions,
            request.AddedObservers,
            usersDict);

        // Deleting every action without adding any leaves an empty flow, which is rejected here.
        if (!doc.FlowActions.Any())
        {
            throw exception.Api(ErrorCodes.ApiDocInconsistent);
        }

        // Renumbering happens before pending and Created steps are read, so minStep below uses the
        // renumbered values.
        removeEmptySteps(doc);
        await refreshSignatureSheetAfterFlowEditAsync(doc, acceptFootnoteVisualRepresentation);

        var hasPendingActions = doc.FlowActions.FirstOrDefault(fa => fa.Status == ActionStatus.Pending) != null;

        // Holds references to the actions still in Created status. It is filtered by step before
        // reminders are created.
        var remindersToBeCreated = doc.FlowActions.FindAll(fa => fa.Status == ActionStatus.Created);

        var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();

        if (hasPendingActions)
        {
            // Uses the step captured before the edit.
            setStepPendingAndCreateNotifications(doc, pendingStep!.Value, notificationDict,
                doc.DisableNotifications);
        }
        else
        {
            // No action is pending, for example because the flow was already signed. If any action
            // is still in Created status, the lowest such step becomes pending.
            var nonCanceledFlowActions = doc.FlowActions
                .Where(fa => fa.Status == ActionStatus.Created);

            //The flow has already been signed but in the addition, some new action was created
            if (nonCanceledFlowActions.Any())
            {
                // Example: Created actions at steps 2 and 3 with none pending give minStep 2. Only
                // step 2 becomes pending, and reminders are created only for its actions.
                var minStep = nonCanceledFlowActions.Min(fa => fa.Step);
                pendingStep = minStep;
                setStepPendingAndCreateNotifications(doc, minStep, notificationDict, doc.DisableNotifications);
            }
            else
            {
                // Reached when no action is pending or Created.
                await updateDocumentFlowAsync(doc, agent);
            }
        }

        await notificationService.CreateNotificationsAsync(notificationDict);
        validateMaxSignersPerDocument(doc.FlowActions, doc.SignatureType);

        var editedActionIds = request.EditedFlowActions.Select(e => e.FlowActionId).ToHashSet();
        //Inclide new actions AND pre-existing actions whose rows were actually modified.
        //Untouched pre-existing actions are skipped to avoid false conflicts with other concurrent owners
        var actionsToValidate = doc.FlowActions
            .Where(fa => !preExistingActionIds.Contains(fa.Id) || editedActionIds.Contains(fa.Id));
        var stepToValidate = actionsToValidate
            .Select(fa => fa.Step).ToHashSet();
        // Only steps that contain new or edited actions are checked.
        flowActionService.ValidateTelrivikStepExclusivity(doc.FlowActions, stepToValidate);

        await flowActionService.ValidateOperatorsAsync(doc, operatorStatesBeforeEdit);

        // Edited actions outside the pending step lose their reminders, as deleted actions do.
        var notifiedFlowActionIds =
            request.EditedFlowActions.FindAll(f => f.Step != pendingStep).ConvertAll(f => f.FlowActionId);

        var flowActionIdToRemove = request.DeletedFlowActionIds.Concat(notifiedFlowActionIds).ToList();

        remindersToBeCreated = remindersToBeCreated.FindAll(fa => fa.Step == pendingStep);
        await reminderService.RemoveRangeAsync(flowActionIdToRemove);
        await reminderService.CreateAsync(remindersToBeCreated.ConvertAll(x => x.Id),
            doc.Subscription);

        // Runs after reminders are rescheduled.
        documentUserService.ResetPending(doc);

        // An edit to an already concluded flow can change the document status, so the status is
        // recomputed.
        if (appGeneralConfig.DisableConcludedFlowEdit == false && documentFlowIsConcluded)
        {
            RecalculateDocumentStatus(doc);
        }

        var editedDetails = getFlowEditedDetails(doc);
        await notificationService.NotifyEditedFlowAsync(doc, editedDetails);

        doc.UpdateDate = DateTimeOffset.Now;

        // The edit details are stored as a JSON blob, and the event refers to that blob by its id.
        var jsonContent =
            mc.ToJson(editedDetails);
        var jsonId = await jsonService.UpdateAsync<DocumentEventFlowEditedDetailsJson>(
            BlobStorageFolders.EventDetails, null, jsonContent);

        business.AddEvent(EventTypes.DocumentFlowEdited, doc, "jsonBlobId:" + jsonId);
        // A single save commits the edit, the event and the updated date. The jobs are enqueued
        // after it.
        await dbContext.SaveChangesAsync();

        jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(new List<Guid> { doc.Id }, JobCancellationToken.Null));
        addFlowParticipantsAsContacts(request.AddedFlowActions, request.AddedObservers);
        await enqueueUpdateActionJobsAsync(doc, null, null);
        // Empty lists are returned as null.
        response.RectifiedParticipants = rectifiedParticipants.Count > 0 ? rectifiedParticipants : null;
        response.MissingAnchors = missingAnchors.Count > 0 ? missingAnchors : null;
        return response;
    }

    /// <summary>
    /// Notified emails can change only on a document that is not paused, concluded, canceled or
    /// expired.
    /// </summary>
    public async Task EditNotifiedEmailsAsync(Document doc, DocumentNotifiedEmailsEditRequest request)
    {
        if (doc.IsPaused)
        {
            throw exception.Api(ErrorCodes.DocumentPausedForbidden);
        }
        if (doc.IsConcluded)
            throw exception.Api(ErrorCodes.NotifiedEmailsDocumentConcluded);
        if (doc.IsCanceled)
            throw exception.Api(ErrorCodes.NotifiedEmailsDocumentCanceled);
        if (doc.IsExpired)
            throw exception.Api(ErrorCodes.NotifiedEmailsDocumentExpired);

        // A null Emails list passes null through to the JSON update.
        var emailsData = buildNotifiedEmailsData(request.Emails, request.EmailsData);

        doc.NotifiedEmailsJsonStorageId = await jsonService.UpdateDocumentNotifiedEmailsJsonAsync(
            doc.NotifiedEmailsJsonStorageId, emailsData);
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Each email gets the language of the first EmailsData entry whose email matches, ignoring
    /// case, or null if none matches. Example: emails ["A@x"] with data [{a@x, pt}] gives [{A@x,
    /// pt}]. Data entries for emails not in the list are dropped.
    /// </summary>
    private static List<NotifiedEmailData>? buildNotifiedEmailsData(List<string>? emails, List<NotifiedEmailData>? emailsData)
    {
        if (emails == null)
            return null;

        return emails.ConvertAll(email => new NotifiedEmailData
        {
            Email = email,
            NotificationLanguage = emailsData?.FirstOrDefault(e =>
                string.Equals(e.Email, email, StringComparison.InvariantCultureIgnoreCase))?.NotificationLanguage
        });
    }

    /// <summary>
    /// Renumbers steps to 1..n while keeping their order. Example: steps {2,4,5} have minimum 2, so
    /// they map 2→1, 4→2 and 5→3. Steps {1,2,3} are left unchanged. Distinct lets several actions
    /// share a step.
    /// </summary>
    private void removeEmptySteps(Document doc)
    {
        if (doc.FlowActions != null && doc.FlowActions.Count > 0)
        {
            var stepsOrdered =
                doc.FlowActions.Select(fa => fa.Step)
                    .Distinct()
                    .OrderBy(s => s);

            // Steps that are distinct, start at 1 and end at their count have no gaps.
            var hasEmptySteps = stepsOrdered.Min() != 1 || stepsOrdered.Max() != stepsOrdered.Count();
            if (hasEmptySteps)
            {
                var stepMapper = stepsOrdered
                    .Select((etapa, index) => new
                    {
                        etapa,
                        index
                    })
                    .ToDictionary(s => s.etapa, s => s.index + 1);

                // Every action is moved through the map, so actions that shared a step still share
                // one.
                doc.FlowActions.ForEach(fa => { fa.Step = stepMapper[fa.Step]; });
            }
        }
    }

    /// <summary>
    /// Filtering by SubmittedById is allowed only when EnableSubmittedByFilter is on. Application
    /// agents are listed through the document repository, and other agents through their
    /// document-user rows.
    /// </summary>
    public async Task<PaginatedSearchResponse<DocumentListModel>> ListAsync(DocumentListParameters searchParams,
        ClaimsPrincipal user)
    {
        exception.Assert(appGeneralConfig.EnableSubmittedByFilter || searchParams.SubmittedById == null,
            ErrorCodes.DocumentsListByUserDisabled);

        var agent = business.CurrentAgent;
        if (agent is Application app)
        {
            return await documentRepository.SelectPaginatedByApplicationAsync(app, user, searchParams);
        }

        return await documentUserRepository.SelectPaginatedByUserAsync(searchParams, agent.Id, user);
    }

    public async Task<PaginatedSearchResponse<DocumentListModel>> ListRecoverableAsync(
        DocumentListParameters searchParams, ClaimsPrincipal user, bool allOrganizations)
    {
        exception.Assert(appGeneralConfig.EnableSubmittedByFilter || searchParams.SubmittedById == null,
            ErrorCodes.DocumentsListByUserDisabled);

        // Deleted documents need RestoreDeletedDocument, and the others need
        // RestoreDocumentStatus.
        var isDeleted = searchParams.IsDeleted;
        var restorationScope = getRecoveryScope(user,
            isDeleted ? Permissions.RestoreDeletedDocument : Permissions.RestoreDocumentStatus, searchParams, allOrganizations);

        // A GUID query with no query type is treated as an immutable id lookup.
        if (searchParams.QueryType == null && Guid.TryParse(searchParams.Q, out _))
        {
            //It prevents users who are NOT from the same subscription from conducting a search
            searchParams.QueryType = DocumentQueryTypes.ImmutableId;
        }

        // The scope, the deleted flag and the current agent's id go to the repository together.
        return await documentRepository.SelectRecoverablePaginatedAsync(restorationScope, searchParams, isDeleted,
                business.CurrentAgent.Id);
    }

    /// <summary>
    /// Each flag is true when the user's organization roles grant that permission anywhere.
    /// </summary>
    public DocumentRecoveryPermissionsModel GetRecoveryPermissions(ClaimsPrincipal user)
    {
        return new DocumentRecoveryPermissionsModel
        {
            RestoreDeleted = !roleAuthorizationService
                .GetOrganizationRolesScope(user, Permissions.RestoreDeletedDocument).IsEmpty,
            RestoreStatus = !roleAuthorizationService
                .GetOrganizationRolesScope(user, Permissions.RestoreDocumentStatus).IsEmpty
        };
    }

    /// <summary>
    /// The scope is the union of the subscription scopes of the two restore permissions, so holding
    /// either permission counts.
    /// </summary>
    public SubscriptionScope GetRestorationScope(ClaimsPrincipal user)
    {
        var restoreDeletedDocScope =
            roleAuthorizationService.GetSubscriptionScope(user, Permissions.RestoreDeletedDocument);

        var restoreDocStatusScope =
            roleAuthorizationService.GetSubscriptionScope(user, Permissions.RestoreDocumentStatus);

        return restoreDeletedDocScope.Union(restoreDocStatusScope);
    }

    /// <summary>
    /// A scope covering all subscriptions skips the lookup. Otherwise each subscription that owns
    /// one of the documents must pass RequirePermissionAsync. A null id list is treated as empty.
    /// </summary>
    public async Task RequireRestorePermissionAsync(ClaimsPrincipal user, List<Guid> documentIds,
        Permissions permission)
    {
        var subscriptionScope = roleAuthorizationService.GetSubscriptionScope(user, permission);
        if (subscriptionScope.All)
            return;

        var subscriptionIds = await documentRepository.SelectSubscriptionIdsAsync(documentIds ?? []);

        foreach (var subscriptionId in subscriptionIds)
        {
            await authService.RequirePermissionAsync(user, new SubscriptionSpecifier(subscriptionId), permission);
        }
    }

    /// <summary>
    /// Builds the scope used for the recoverable listing. Business and subaccount organization
    /// types get SubscriptionScope.Of() with no arguments.
    /// </summary>
    private SubscriptionScope getRecoveryScope(ClaimsPrincipal user, Permissions permission,
        DocumentListParameters searchParams, bool allOrganizations)
    {
        //Specific organization (business and subaccount) does not have restorableById scope
        if (searchParams.OrganizationType is OrganizationType.Business or OrganizationType.Subaccount)
        {
            return SubscriptionScope.Of();
        }

        // allOrganizations selects the user's subscription scope. Otherwise only the user's
        // organization role scope is used.
        var userScope = allOrganizations
            ? roleAuthorizationService.GetSubscriptionScope(user, permission)
            : roleAuthorizationService.GetOrganizationRolesScope(user, permission);

        if (searchParams.OrganizationId == null)
        {
            return userScope;
        }

        // A given OrganizationId narrows the user's scope to that single organization.
        return userScope.Restrict(searchParams.OrganizationId.Value);
    }
}
