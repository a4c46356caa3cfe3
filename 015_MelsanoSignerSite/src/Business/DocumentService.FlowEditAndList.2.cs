/*
 * Updates an existing document in several ways: its information (name, description, expiration,
 * access validation type and tags), its signing flow (deleting, editing and adding flow actions
 * and observers), and the e-mail addresses it notifies. It also lists documents for the current
 * agent and builds a single document's view model. The two larger edit methods follow the same
 * pattern: guard checks first, then in-memory changes to the tracked entities, notifications, a
 * JSON blob with event details whose id is written into a document event, and one
 * SaveChangesAsync. Background jobs and reminders are scheduled only once the changes are saved.
 */
using CsvHelper;
using Hangfire;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Consts;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.Api;
using Melsano.Signer.Site.Classes.Dto.Business;
using Melsano.Signer.Site.Classes.Extensions;
using Melsano.Signer.Site.Classes.Interfaces;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Components.EmailTemplates;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Controllers.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Core;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Helpers;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SixLabors.ImageSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Datavalid = Melsano.Datavalid.Client;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Event details are built from the document's current values before the request is copied
        /// onto it, so the Previous* fields still hold the old data. Moving the assignments above
        /// the details object would make each Previous value equal its Current value.
        /// </summary>
        public async Task UpdateDocumentInformationAsync(Document document, UpdateDocumentInformationsRequest request)
        {
            await validateTagLabelsForUpdateAsync(document, request);

            // When the flow is closed, the expiration date in the request is neither validated nor
            // applied, and the stored date is kept.
            bool isDocumentFlowOpen = !document.IsConcluded && !document.IsCanceled && !document.IsExpired;

            if (isDocumentFlowOpen)
            {
                validateExpirationDate(request, true);
            }
            // For an open flow, a request without ExpirationDate yields null, which clears any
            // existing expiration. For example, a document expiring on some date plus a request
            // with no date gives newExpirationDate = null and hasChangedExpirationDate = true.
            DateTimeOffset? newExpirationDate = isDocumentFlowOpen
                ? (request.ExpirationDate.HasValue ? getExpirationDate(request.ExpirationDate.Value) : default(DateTimeOffset?))
                : document.ExpirationDate;

            var editedTags = request.EditedTags.ConvertAll(et => et.Id);

            bool hasChangedName = request.Name != document.Name;
            bool hasChangedDescription = request.Description != document.Description;
            // True when exactly one side has a value, or both have values that differ. Null to
            // null and equal dates give false.
            bool hasChangedExpirationDate = (document.ExpirationDate.HasValue != newExpirationDate.HasValue) ||
                                     (document.ExpirationDate.HasValue && document.ExpirationDate != newExpirationDate);
            // A null AccessValidationType in the request means "leave as is", so it never counts
            // as a change.
            bool hasChangedAccessValidationType = request.AccessValidationType != null
                && request.AccessValidationType != document.AccessValidationType;

            // The repository applies the tag changes to the document and returns the added, edited
            // and deleted tags, which are used only for the event details.
            var (addedTags, editedTagModels, deletedTags) = documentTagRepository.UpdateDocument(document, request);

            // The Previous* fields are filled only for changed values. CurrentName and
            // CurrentDescription always carry the request values, while
            // CurrentAccessValidationType is null unless it changed.
            Site.Classes.Json.DocumentEventInformationEditedDetailsJson eventDetails =
                new Site.Classes.Json.DocumentEventInformationEditedDetailsJson
                {
                    PreviousName = hasChangedName ? document.Name : null,
                    CurrentName = request.Name,
                    HasChangedName = hasChangedName,
                    PreviousDescription = hasChangedDescription ? document.Description : null,
                    CurrentDescription = request.Description,
                    HasChangedDescription = hasChangedDescription,
                    PreviousExpirationDate = hasChangedExpirationDate ? document.ExpirationDate : null,
                    CurrentExpirationDate = newExpirationDate,
                    HasChangedExpirationDate = hasChangedExpirationDate,
                    PreviousAccessValidationType = hasChangedAccessValidationType ? document.AccessValidationType : null,
                    CurrentAccessValidationType = hasChangedAccessValidationType ? request.AccessValidationType : null,
                    HasChangedAccessValidationType = hasChangedAccessValidationType,
                    AddedTags = addedTags.ConvertAll(dt => mc.ToJson(dt)),
                    EditedTags = editedTagModels,
                    DeletedTags = deletedTags.ConvertAll(dt => mc.ToJson(dt))
                };

            Agent editor = business.CurrentAgent;

            document.Name = request.Name;
            document.Description = request.Description;
            // Same rule as hasChangedAccessValidationType: a null value leaves the stored type
            // untouched.
            if (request.AccessValidationType != null)
            {
                document.AccessValidationType = request.AccessValidationType.Value;
            }
            document.UpdateDate = DateTimeOffset.Now;
            document.ExpirationDate = newExpirationDate;

            // The stored expire-job id no longer matches the new date. A new job is scheduled
            // after saving, but only when a new date exists.
            if (hasChangedExpirationDate)
            {
                document.ExpireDocumentJobId = null;
            }

            #region Notifica
            // Notification is requested before the save, using the details gathered above.
            await notificationService.NotifyDocumentInformationUpdatedAsync(
                document,
                editor,
                eventDetails);
            #endregion Notifica

            // The details are stored as a JSON blob, and the event text references it as
            // "jsonBlobId:<id>".
            string jsonBlobId = await jsonService.UpdateAsync(
                BlobStorageFolders.EventDetails,
                null,
                eventDetails);

            # region Evento do documento
            business.AddEvent(EventTypes.UpdateInformation, document, "jsonBlobId:" + jsonBlobId);
            #endregion Evento do documento

            // One save persists the document fields, the tag changes and the event together.
            await dbContext.SaveChangesAsync();

            // Scheduling happens only after the save, and only when the expiration date actually
            // changed.
            if (hasChangedExpirationDate)
            {
                if (newExpirationDate.HasValue)
                {
                    await scheduleExpireDocumentsJobAsync(new List<Guid> { document.Id }, newExpirationDate.Value);
                    logger.LogInformation($"Updated expiration date {newExpirationDate.Value} for document {document.Id}");
                }
                else
                {
                    logger.LogInformation($"Removed expiration date of document {document.Id}");
                }
            }
            enqueueNotSentNotifications(document);
        }

        /// <summary>
        /// The order matters. Observers and actions are removed, then edited, and the pending step
        /// is captured before either. Added participants are validated, resolved to users and
        /// appended, steps are renumbered, and a pending step is chosen. After that come
        /// notifications, reminders, status recalculation, the event and the save. Jobs run after
        /// the save. The response lists rectified participants, or null when there are none.
        /// </summary>
        public async Task<DocumentFlowEditResponse> EditFlowAsync(Document doc, DocumentFlowEditRequest request)
        {
            DocumentFlowEditResponse response = new DocumentFlowEditResponse();

            #region Valida soma e subtrai
            // With simplified manifests enabled, adding or deleting flow actions is always
            // rejected. Any flow edit is rejected unless EnableEditFlow is also set.
            if (validationStampConfig.Value.Enabled && validationStampConfig.Value.AddSimplifiedManifest)
            {
                var hasDeletedSimplifiedManifest = request.DeletedFlowActionIds is { Count: > 0 };
                var hasAddedSimplifiedManifest = request.AddedFlowActions is { Count: > 0 };

                if (!validationStampConfig.Value.EnableEditFlow || hasDeletedSimplifiedManifest || hasAddedSimplifiedManifest)
                {
                    throw exception.Api(ErrorCodes.CannotEditEnvelopeDocumentType);
                }
            }
            #endregion Valida soma e subtrai

            // Documents with a notary type are rejected before any other state check.
            if (doc.NotaryType.HasValue)
                throw exception.Api(ErrorCodes.DocumentIsNotEditable);

            bool isFlowConcluded = doc.IsFlowConcluded;

            // A concluded flow can be edited only when concluded-flow editing is enabled and the
            // signature type is not simple.
            if ((appGeneralConfig.DisableConcludedFlowEdit || doc.SignatureType == SignatureTypes.simple) && isFlowConcluded)
            {
                throw exception.Api(ErrorCodes.DocumentIsConcluded);
            }

            if (doc.IsCanceled)
            {
                throw exception.Api(ErrorCodes.DocumentIsCanceled);
            }

            if (doc.IsExpired)
            {
                throw exception.Api(ErrorCodes.DocumentIsExpired);
            }

            if (doc.IsRefused)
            {
                throw exception.Api(ErrorCodes.DocumentIsRefused);
            }

            if (doc.Type.IsHealthType())
            {
                throw exception.Api(ErrorCodes.CannotEditHealthDocumentType, new { doc.Type });
            }

            // Usuário tentando editar fluxo que foi concluido, e não tentou adicionar nova etapa
            if (isFlowConcluded && !request.AddedFlowActions.Any())
            {
                // On a concluded flow, observer changes are allowed only together with added
                // actions, because only those reopen the flow.
                if (request.EditedObservers.Any() || request.DeletedObserverIds.Any() || request.AddedObservers.Any())
                {
                    throw exception.Api((ErrorCodes.OpenFlowRequiredToManageObservers));
                }
            }

            // Observers are removed before actions are processed, so later validation and user
            // updates work on the reduced set.
            observerService.RemoveDocumentObservers(doc, request.DeletedObserverIds);

            //Pega a etapa pendente ANTES de remover e editar as ações
            // para preservar a etapa pendente mesmo que ela seja editada
            int? pendingStep = doc.FlowActions.FirstOrDefault(fa => fa.Status == ActionStatus.Pending)?.Step;

            // Deleted actions are removed before edits are applied, so edits never act on actions
            // that are about to go.
            await flowActionService.RemoveDocumentActionsAsync(doc, request.DeletedFlowActionIds);
            // The list returned here collects every rectified participant. Observer and user-based
            // rectifications are appended to it below, and it becomes the response.
            var rectifiedParticipants = await flowActionService.UpdateActionsAsync(doc, pendingStep, request.EditedFlowActions);

            //Removendo DocumentUser vinculado a fluxos excluídos e atualizando Name com possiveis alterações de Ações/Observadores
            documentUserService.UpdateDocumentUsersWithFlowAction(doc);

            rectifiedParticipants.AddRange(await observerService.UpdateObserversAsync(doc, request.EditedObservers));

            // Scale validation runs only for XML documents that are not forced to CAdES
            // signatures.
            bool runScaleValidation = !doc.ForceCadesSignature && Constants.MimeTypes.Xml.Contains(doc.MimeType);
            await flowActionService.ValidateFlowActionsAsync(
                request.AddedFlowActions,
                request.AddedObservers,
                runScaleValidation,
                doc.Type,
                pendingStep,
                signatureType: doc.SignatureType,
                securityContextId: doc.SecurityContextId,
                InstanceSubscriptionId: doc.SubscriptionId);

            // Edited actions are checked against the document's actions as they stand after the
            // removals and edits above.
            await flowActionService.ValidateEditFlowActionsAsync(request.EditedFlowActions, doc.FlowActions, null, doc.SignatureType, doc.SecurityContextId, doc.SubscriptionId);

            business.EnsureValidModel();

            Agent agent = business.CurrentAgent;

            // Users for the added actions and observers are found or created first, because both
            // rectification and AddActions take this dictionary.
            var usersDict = await flowActionService.FindOrCreateParticipantsUserAsync(request.AddedFlowActions,
                 request.AddedObservers,
                 doc.Subscription);

            var rectifiedObserversByUser = await rectifyParticipantsByUserAsync(
                request.AddedFlowActions,
                request.AddedObservers,
                usersDict);

            rectifiedParticipants.AddRange(rectifiedObserversByUser);

            // These ids are taken before the new actions are added, so that affectedSteps can
            // later tell new actions apart from existing ones.
            var preExistingActionIds = doc.FlowActions.Select(fa => fa.Id).ToHashSet();

            flowActionService.AddActions(doc, request.AddedFlowActions, request.AddedObservers, usersDict);

            // An edit that leaves the document with no actions at all is rejected.
            if (!doc.FlowActions.Any())
            {
                throw exception.Api(ErrorCodes.DocumentNeedsActions);
            }
            // Steps are renumbered to close the gaps left by deleted actions, for example steps 1,
            // 3 and 4 become 1, 2 and 3.
            removeEmptySteps(doc);

            // caso etapa pendente tenha sido removida, seta a nova como pendente
            bool hasPendingStep = doc.FlowActions.FirstOrDefault(fa => fa.Status == ActionStatus.Pending) != null;
            // Actions still Waiting are captured before any step is set pending. The list is later
            // narrowed to the pending step to create reminders.
            var remindersToBeCreated = doc.FlowActions.FindAll(fa => fa.Status == ActionStatus.Waiting);

            var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();

            // A pending action still exists, so the step captured before the edits is set pending
            // again and its notifications are gathered into notificationDict.
            if (hasPendingStep)
            {
                setStepPendingAndCreateNotifications(
                    doc,
                    pendingStep.Value,
                    notificationDict,
                    disableNotifications: doc.DisableNotifications);
            }
            else
            {
                // No pending action is left, so the lowest step among actions that are neither
                // rejected nor waiting for parent approval becomes pending. For example, a
                // rejected action at step 1 and waiting actions at steps 2 and 3 give pending step
                // 2.
                var actionsNotRejectedOrWaitingApproval = doc.FlowActions
                    .Where(fa => fa.Status != ActionStatus.Rejected && fa.Status != ActionStatus.WatingParentApproval);

                if (actionsNotRejectedOrWaitingApproval.Any())
                {
                    pendingStep = actionsNotRejectedOrWaitingApproval.Min(fa => fa.Step);
                    setStepPendingAndCreateNotifications(doc,
                        pendingStep.Value,
                        notificationDict,
                        disableNotifications: doc.DisableNotifications);
                }
                else
                {
                    // No action can become pending, so the document's flow state is updated
                    // instead of opening a step.
                    await updateDocumentFlowAsync(doc, agent);
                }
            }

            // All notifications gathered while setting the pending step are created in one call.
            await notificationService.CreateNotificationsAsync(notificationDict);

            //Valida se todos os usuários envolvidos no documento foram convidados de acordo com o fluxo de assinatura em lote 
            validateMaxSignersPerDocument(doc.FlowActions, doc.SignatureType);

            // Remove reminders de etapas pendentes e inseri para a etapa corrente
            var editedActionIds = request.EditedFlowActions.Select(e => e.FlowActionId).ToHashSet();

            // Calcula steps afetados: novos (não existiam) + editados (stepMapper pode ter mudado)
            var affectedSteps = doc.FlowActions
                .Where(fa => !preExistingActionIds.Contains(fa.Id) || editedActionIds.Contains(fa.Id))
                .Select(fa => fa.Step)
                .ToHashSet();

            // Only the steps of new or edited actions are checked. For example, adding an action
            // at step 2 and editing one at step 4 checks steps {2, 4}.
            flowActionService.ValidateTelrivikStepExclusivity(doc.FlowActions, affectedSteps);

            // Reminders are keyed by flow action id. An edited action outside the pending step
            // loses its reminder.
            var reminderIds = request.EditedFlowActions
                .FindAll(f => f.Step != pendingStep)
                .ConvertAll(f => f.FlowActionId);

            // Deleted actions lose their reminders as well.
            var idsToBeRemoved = request.DeletedFlowActionIds.Concat(reminderIds).ToList();

            // New reminders are created only for actions that were Waiting and belong to the
            // current pending step.
            remindersToBeCreated = remindersToBeCreated
                .FindAll(fa => fa.Step == pendingStep);

            await reminderService.RemoveRangeAsync(idsToBeRemoved);

            await reminderService.CreateAsync(
                remindersToBeCreated.ConvertAll(x => x.Id), doc.Subscription);

            //Remove usuarios que ficaram sem ações no documento
            documentUserService.ResetPending(doc);

            // When a concluded flow was edited, for example by adding a new step, the document
            // status is recomputed from the new actions.
            if (!appGeneralConfig.DisableConcludedFlowEdit && isFlowConcluded)
            {
                RecalculateDocumentStatus(doc);
            }

            var editedDetails = getFlowEditedDetails(doc);

            await notificationService.NotifyEditedFlowAsync(doc, editedDetails);

            doc.UpdateDate = DateTimeOffset.Now;

            var jsonId = await jsonService.UpdateAsync(
                BlobStorageFolders.EventDetails, null, mc.ToJson(editedDetails));

            business.AddEvent(EventTypes.EditFlow, doc, "jsonBlobId:" + jsonId);

            // The job and the contact additions below run only after the save succeeds.
            await dbContext.SaveChangesAsync();

            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(new() { doc.Id }, JobCancellationToken.Null));
            addFlowParticipantsAsContacts(request.AddedFlowActions, request.AddedObservers);

            await enqueueUpdateActionJobsAsync(doc);

            // An empty list is returned as null.
            response.RectifiedParticipants = rectifiedParticipants.Count > 0 ? rectifiedParticipants : null;

            return response;
        }

        /// <summary>
        /// Only documents that are not concluded, canceled or expired accept new notified e-mails.
        /// When request.Emails is null, null is passed on as the data to store.
        /// </summary>
        public async Task EditNotifiedEmailsAsync(Document doc, DocumentNotifiedEmailsEditRequest request)
        {
            if (doc.IsConcluded)
                throw exception.Api(ErrorCodes.CannotEditNotifiedEmailsDocumentIsConcluded);
            if (doc.IsCanceled)
                throw exception.Api(ErrorCodes.CannotEditNotifiedEmailsDocumentIsCanceled);
            if (doc.IsExpired)
                throw exception.Api(ErrorCodes.CannotEditNotifiedEmailsDocumentIsExpired);

            var emailsData = buildNotifiedEmailsData(request.Emails, request.EmailsData);
            doc.NotifiedEmailsJsonStorageId = await jsonService.UpdateDocumentNotifiedEmailsJsonAsync(
                doc.NotifiedEmailsJsonStorageId, emailsData);
            await dbContext.SaveChangesAsync();
        }

        private static List<NotifiedEmailData> buildNotifiedEmailsData(List<string> emails, List<NotifiedEmailData>? emailsData)
        {
            if (emails == null)
                return null;

            return emails.ConvertAll(email => new NotifiedEmailData
            {
                Email = email,
                NotificationLanguage = emailsData?.FirstOrDefault(e => string.Equals(e.Email, email, StringComparison.InvariantCultureIgnoreCase))?.NotificationLanguage
            });
        }

        /// <summary>
        /// Renumbers the steps to 1..n while keeping their relative order, so actions that shared a
        /// step still share one. For example, steps {1, 3, 3, 5} give mapper {1→1, 3→2, 5→3}.
        /// </summary>
        private void removeEmptySteps(Document doc)
        {
            if (doc.FlowActions != null && doc.FlowActions.Count > 0)
            {
                var steps = doc.FlowActions.Select(fa => fa.Step).Distinct().OrderBy(s => s);
                // The steps are distinct and sorted, so they run without gaps from 1 exactly when
                // the minimum is 1 and the maximum equals the count. For {1, 3, 5}, the maximum 5
                // differs from the count 3, so there is a hole.
                bool hasHole = steps.Min() != 1 || steps.Max() != steps.Count();

                if (hasHole)
                {
                    IDictionary<int, int> stepMapper = steps
                        .Select((etapa, index) => new { etapa, index })
                        .ToDictionary(s => s.etapa, s => s.index + 1);

                    doc.FlowActions.ForEach(fa => fa.Step = stepMapper[fa.Step]);
                }
            }
        }

        /// <summary>
        /// Application agents get documents through the application query, which also receives the
        /// caller's claims. Every other agent gets documents through its DocumentUser links, looked
        /// up by agent id.
        /// </summary>
        public async Task<PaginatedSearchResponse<DocumentListModel>> ListAsync(DocumentListParameters searchParams, ClaimsPrincipal user)
        {
            var agent = business.CurrentAgent;

            if (agent is Application app)
                return await documentRepository.SelectPaginatedByApplicationAsync(app, user, searchParams);

            return await documentUserRepository.SelectPaginatedByUserAsync(searchParams, agent.Id);
        }

        public async Task<DocumentModel> GetDocumentModelAsync(Document document, ClaimsPrincipal claims)
        {
            // The permission check runs before any files, e-mails or attachments are loaded.
            await authService.RequirePermissionAsync(claims, document, Permissions.DocumentView);

            List<DocumentFile> files = null;

            // Part files are loaded only for envelopes; for other documents files stays null.
            if (document.IsEnvelope)
            {
                files = await documentFileRepository.SelectByDocumentIdAndTypeAsync(
                    document.Id, DocumentFileTypes.EnvelopePart);
            }

            var notifiedEmails = await jsonService.GetDocumentNotifiedEmailsWithLanguageAsync(document.NotifiedEmailsJsonStorageId);

            await attachmentService.LoadAttachmentsForUserAsync(claims, document);
            // docUser is null when the caller has no DocumentUser link to this document.
            var docUser = document.DocumentUsers.FirstOrDefault(du => du.UserId == claims.GetAgentId());

            bool hideDownloadOption = await subscriptionService.CheckHideDownloadOptionForPendingDocumentsAsync(document.SubscriptionId);

            var model = this.mc.ToModel(document, docUser, claims, hideDownloadOption, files, notifiedEmails);
            // The access validation type is hidden from the model while the access-validation
            // feature is disabled.
            model.AccessValidationType = !documentAccessValidationConfig.Enabled ? null : document.AccessValidationType;
            return model;
        }
    }
}
