/*
 * Soft-deletes and expires documents as part of DocumentService. Deletion checks the caller's
 * delete permission, may notify participants, marks the document deleted, detaches its users and
 * folder, removes reminders and saves, then runs the deleted-document webhook and queues follow-up
 * jobs. Expiry acts only on live documents whose expiration date has passed: it marks them
 * expired, clears pending flags, notifies, resets pending flow actions and saves, then queues one
 * job per webhook that accepts expired events. Both paths save before queuing background work, and
 * the queued jobs receive only ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Commons.EmailSender;
using Melsano.Commons.TrustArbitrator;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.Signer.Site.Business
{
	public partial class DocumentService
	{
		/// <summary>
		/// Deletes each found document with notifications suppressed, recording a result per item
		/// instead of stopping at the first failure; ids the repository does not return get no
		/// entry.
		/// </summary>
		public async Task<List<BatchItemResultModel>> DeleteDocumentsAsync(List<Guid> ids, ClaimsPrincipal user)
		{
			var batchItemResultList = new List<BatchItemResultModel>();

			var documents = await documentRepository.SelectByIdsAsync(ids);
			foreach (var doc in documents)
			{
				try
				{
					await DeleteDocumentAsync(doc, user, true);

					batchItemResultList.Add(new BatchItemResultModel
					{
						Id = doc.Id,
						Success = true
					});
				}
				catch (Exception e)
				{
					// Only an ApiException supplies a message; any other exception leaves
					// ErrorMessage null.
					batchItemResultList.Add(new BatchItemResultModel
					{
						Id = doc.Id,
						Success = false,
						ErrorMessage = (e as ApiException)?.ErrorMessage
					});
				}
			}

			return batchItemResultList;
		}

		public async Task DeleteDocumentAsync(Document doc, ClaimsPrincipal user, bool disableNotifications)
		{
			// The permission check comes first, so a refused call changes nothing and sends no
			// notice.
			await authService.RequirePermissionAsync(user, doc, Permissions.DeleteDocument);

			// Participants are notified before the state changes, unless this is disabled in
			// config or the caller passes true, as the batch delete always does.
			if (!appGeneralConfig.DisableNotifyParticipantsOnDocumentDeleted && !disableNotifications)
				await notificationService.NotifyDeletedDocumentAsync(doc);

			doc.IsDeleted = true;
			doc.DocumentUsers = new List<DocumentUser>();
			doc.UpdateDate = timeService.GetDateNow();
			// Clearing FolderId removes the document from the folder, so the old id is kept in
			// DeletedFromFolderId and the folder's UpdateDate is touched.
			if (doc.FolderId != null)
			{
				doc.Folder.UpdateDate = timeService.GetDateNow();
				doc.DeletedFromFolderId = doc.FolderId;
				doc.FolderId = null;
			}

			business.AddEvent(EventTypes.DocumentDeleted, doc);

			await reminderService.RemoveDocumentReminders(doc);

			// One save commits the flag, the emptied user list, the folder change and the event,
			// so the webhook and queued notifications only follow a stored delete.
			await dbContext.SaveChangesAsync();

			await webhookService.ProcessDeletedDocumentWebhookAsync(new List<Guid>() { doc.Id }, DocumentsDeletedAction.Delete, doc.Subscription);

			enqueueNotSentNotifications(doc);

			// Cancel any TELRIVIK sessions associated with this document (fire-and-forget)
			if (telrivikConfig.Enabled)
				jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, null, Hangfire.JobCancellationToken.Null));
		}

		public async Task ExpireDocumentAsync(Document doc, CancellationToken ct = default)
		{
			// Returns quietly for documents that are concluded, canceled, paused, already expired,
			// deleted or without an expiration date, so repeated calls do nothing.
			if (doc.IsConcluded || doc.IsCanceled || doc.IsPaused || doc.Status == DocumentStatus.Expired || doc.ExpirationDate == null || doc.IsDeleted)
			{
				return;
			}

			var now = timeService.GetDateNow();

			// An expiration still ahead of now, such as tomorrow when called today, is logged as
			// an error and the document is left untouched.
			if (doc.ExpirationDate.Value > now)
			{
				logger.LogError("Expire date {ExpirationDate} has not yet arrived for document {DocumentId}", doc.ExpirationDate.Value, doc.Id);
				return;
			}

			// Mark all users as no longer pending, as they will no longer be able to sign for the document
			doc.DocumentUsers.ForEach(du => du.IsPending = false);

			doc.UpdateDate = now;
			doc.Status = DocumentStatus.Expired;
			if (doc.FolderId != null)
			{
				doc.Folder.UpdateDate = now;
			}

			business.AddEvent(EventTypes.Expired, doc);

			await notificationService.NotifyExpiredDocumentAsync(doc);

			await flowActionService.ResetPendingActionsAsync(doc, ct);
			await dbContext.SaveChangesAsync(ct);
			enqueueNotSentNotifications(doc);

			// Send webhook notifications to all subscribers
			var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
			var hasWebhook = await webhookService.HasWebhooksAsync(subscription);
			if (hasWebhook)
			{
				var webhookChannels = await webhookService.GetWebhooksAsync(subscription);
				// Each webhook that accepts DocumentExpired gets its own queued job keyed by
				// document and webhook id.
				foreach (var webhook in webhookChannels.Where(w => w.Accepts(WebhookTypes.DocumentExpired)))
				{
					jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentExpiredAsync(doc.Id, webhook.Id, Hangfire.JobCancellationToken.Null));
				}
			}

			// Cancel any TELRIVIK sessions associated with this document (fire-and-forget)
			if (telrivikConfig.Enabled)
				jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, null, Hangfire.JobCancellationToken.Null));
		}
	}
}
