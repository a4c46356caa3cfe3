/*
 * Handles the deletion of documents, alone or in batches, and the processing of document expiry.
 * Each path checks the document's state or the user's permission, then changes its flags,
 * participants and folder timestamp. It records an event and saves through the shared dbContext.
 * Only after that save does it queue follow-up work: unsent notifications, webhook jobs and, when
 * the integration is enabled, a session-cancel job. DeleteDocumentsByGuidsAsync reuses
 * DeleteDocumentAsync for each document, with notifications switched off.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Abstractions;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Blocos;
using Melsano.Signer.Api.Blocos.Models;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Tags;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Hangfire;
using Melsano.Spa.Engine.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Signer.Abstractions.Templates;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Integrations.Telrivik.Abstractions.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Exceptions;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Mappings;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Authorization;
using Melsano.Signer.Site.Services;
using File = Melsano.Signer.Site.Entities.File;
using Permissions = Melsano.Signer.Api.Permissions;
using System.Security.Claims;
using Melsano.Commons.Extensions;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Blocos.Models.AssinaturaSimples;
using Melsano.Signer.Api.Documents.PdfJson;
using Microsoft.AspNetCore.Http;
using Hangfire;
using Activity = Melsano.Pki.Activity;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        public async Task<List<BatchItemResultModel>> DeleteDocumentsByGuidsAsync(List<Guid> ids, ClaimsPrincipal user)
        {
            var documents = await this.documentRepository.SelectByIdsAsync(ids);
            List<BatchItemResultModel> resModel = new List<BatchItemResultModel>();

            foreach (var document in documents)
            {
                try
                {
                    // Passing true suppresses the deleted-document notification for each batch
                    // item, whatever the config says.
                    await this.DeleteDocumentAsync(document, user, true);
                    resModel.Add(new BatchItemResultModel() { Id = document.Id, Success = true });
                }
                catch (Exception e)
                {
                    // A failure on one document does not stop the batch; ErrorMessage stays null
                    // unless the exception is an ApiException.
                    resModel.Add(new BatchItemResultModel() { Id = document.Id, Success = false, ErrorMessage = (e as ApiException)?.ErrorMessage });
                }
            }

            return resModel;
        }

        public async Task ProcessDocumentExpirationAsync(Document doc, CancellationToken ct)
        {
            // A document that is finished, canceled, already expired, deleted or without an expiry
            // date is left untouched, so a repeat call after expiry returns here.
            if (doc.IsConcluded || doc.IsCanceled || doc.Status == DocumentStatus.Expired || doc.ExpirationDate == null || doc.IsDeleted)
                return;

            var dateNow = timeService.GetDateNow();
            
            // A date still in the future is logged as an error and nothing changes; a date equal
            // to now counts as expired.
            if (doc.ExpirationDate > dateNow)
            {
                logger.LogError("Expire date {ExpirationDate} has not yet arrived for document {DocumentId}", doc.ExpirationDate.Value, doc.Id);
                return;
            }

            // Clears every participant's pending flag so no one stays waiting on an expired
            // document.
            doc.DocumentUsers.ForEach(du => du.IsPending = false);
            doc.UpdateDate = dateNow;
            doc.Status = DocumentStatus.Expired;
            
            if (doc.FolderId.HasValue)
            {
                doc.Folder.UpdateDate = dateNow;    
            }

            this.business.AddEvent(EventTypes.DocumentExpiration, doc);

            await notificationService.NotifyExpiredDocumentAsync(doc);

            await flowActionService.ResetPendingActionsAsync(doc, ct);
            
            // Changes from the steps above are saved before any background job is queued below.
            await dbContext.SaveChangesAsync(ct);

            enqueueNotSentNotifications(doc);

            // Uses the loaded navigation property when present; otherwise it loads the
            // subscription by id.
            var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);

            // Webhooks are fetched only when the subscription has stored webhook settings.
            if (!string.IsNullOrEmpty(subscription.WebhookSettingsJsonStorageId))
            {
                var webhooks = await webhookService.GetWebhooksAsync(subscription);

                foreach (var webhook in webhooks)
                {
                    // Queues one job per webhook; JobCancellationToken.Null is the placeholder
                    // that Hangfire replaces with the real token when the job runs.
                    jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentExpiredAsync(doc.Id, webhook.Id, JobCancellationToken.Null));
                }
            }

            if (telrivikConfig.Enabled)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, null, JobCancellationToken.Null));
            }
        }

        public async Task DeleteDocumentAsync(Document doc, ClaimsPrincipal user, bool disableNotifications)
        {
            // The permission check runs before any state changes, so a denied user leaves the
            // document untouched.
            await authService.RequirePermissionAsync(user, doc, Permissions.CanDeleteDocument);

            // The notification is sent only when neither the global setting nor the caller
            // disables it, and it runs while DocumentUsers is still populated.
            if(!this.appGeneralConfig.DisableNotifyParticipantsOnDocumentDeleted && !disableNotifications) 
            {
                await notificationService.NotifyDeletedDocumentAsync(doc);
            }

            doc.IsDeleted = true;
            doc.DocumentUsers = new List<DocumentUser>();
            doc.UpdateDate = timeService.GetDateNow();

            // The folder's timestamp is updated through the navigation property before the
            // document is detached from the folder.
            if (doc.FolderId != null)
            {
                doc.Folder.UpdateDate = timeService.GetDateNow();                
                doc.FolderId = null;
            }
            
            business.AddEvent(EventTypes.DocumentDeletion, doc);

            await this.reminderService.RemoveDocumentReminders(doc);
            // No cancellation token is passed here, unlike in the expiration path.
            await this.dbContext.SaveChangesAsync();

            // Deletion webhooks receive a single-item id list with the Deleted action.
            await webhookService.ProcessDeletedDocumentWebhookAsync(new List<Guid>(){doc.Id}, DocumentsDeletedAction.Deleted, doc.Subscription);
            
            this.enqueueNotSentNotifications(doc);

            if (telrivikConfig.Enabled)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, null, JobCancellationToken.Null));
            }
        }
    }
}
