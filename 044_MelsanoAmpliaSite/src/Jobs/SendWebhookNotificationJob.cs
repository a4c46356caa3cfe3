/*
 * Background job that delivers one stored webhook notification over HTTP and records the outcome.
 * Enqueue schedules RunAsync with the notification id, and RunAsync hands runAsync to the base job
 * runner as a long-running task keyed by that id. runAsync loads the notification, checks that the
 * subscription has a webhook, builds the event model (only orders are supported), and sends the
 * request. It then updates attempt data, status and the error-response blob, and saves the result.
 * When delivery did not succeed it throws, so the job ends as failed.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Webhooks;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Jobs
{
	public class SendWebhookNotificationJob : BaseJob
	{
		private readonly IHttpClientFactory clientFactory;
		private readonly EntitiesRepository entitiesRepository;
		private readonly ILogger<WebhookService> logger;
		private readonly SubscriptionCache subscriptionCache;
		private readonly BlobStorage blobStorage;
		private readonly ModelConverter mc;
		private readonly ScopedModelConverter scopedModelConverter;
		private readonly IDataProtectionProvider dataProtectionProvider;
		private readonly ITimeProvider timeProvider;

		public SendWebhookNotificationJob(
			ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
			IHttpClientFactory clientFactory,
			EntitiesRepository entitiesRepository, ILogger<WebhookService> logger,
			SubscriptionCache subscriptionCache, BlobStorage blobStorage,
			ModelConverter mc,
			ScopedModelConverter scopedModelConverter,
			IDataProtectionProvider dataProtectionProvider,
			ITimeProvider timeProvider)
			: base(loggerFactory, executionLocator)
		{
			this.clientFactory = clientFactory;
			this.entitiesRepository = entitiesRepository;
			this.logger = logger;
			this.subscriptionCache = subscriptionCache;
			this.blobStorage = blobStorage;
			this.mc = mc;
			this.scopedModelConverter = scopedModelConverter;
			this.dataProtectionProvider = dataProtectionProvider;
			this.timeProvider = timeProvider;
		}

		/// <summary>
		/// Only the notification id is captured as a job argument. The token passed here is
		/// JobCancellationToken.Null.
		/// </summary>
		public static void Enqueue(IJobScheduler jobScheduler, Guid webhookNotificationId)
			=> jobScheduler.Enqueue<SendWebhookNotificationJob>(j => j.RunAsync(webhookNotificationId, JobCancellationToken.Null));

		public Task RunAsync(Guid webhookNotificationId, IJobCancellationToken jct)
			=> RunAsync(webhookNotificationId.ToString(), jct,
				ct => runAsync(webhookNotificationId, ct),
				longRunning: true);


		private async Task runAsync(Guid webhookNotificationId, CancellationToken ct)
		{
			var notification = await entitiesRepository.GetRequiredWebhookNotificationAsync(webhookNotificationId);

			if (notification.Notified) {
				// State possibly inconsistent, do not send  notification again
				logger.LogInformation("Aborting job because notification has already been sent");
				return;
			}

			var sub = await subscriptionCache.GetAsync(notification.SubscriptionId);

			// Throwing makes the job fail visibly instead of silently dropping the notification.
			if (!sub.IsWebhookEnabled)
				throw new InvalidOperationException("The subscription of the given object does not have a webhook configured");

			WebhookEventModel eventModel;
			switch (notification.EntityType) {
				case Api.EntityTypes.Order:
					eventModel = await getOrderEventModelAsync(notification.EntityId);
					break;
				default:
					throw new NotSupportedException($"Entity type not supported: {notification.EntityType}");
			}

			// The model builders fill only entity content, so the event type is copied from the
			// stored notification afterwards.
			eventModel.Type = notification.Type;

			var request = WebhookUtils.BuildRequest(eventModel, sub.WebhookSettings, dataProtectionProvider);
			// The named client is chosen by the subscription id.
			var httpClient = clientFactory.CreateClient(sub.Id.ToString());

			// Attempt count and time are set before sending, so they are saved even when the send
			// throws.
			notification.Attempts++;
			notification.DateLastAttempt = timeProvider.Now;

			HttpResponseMessage response = null;
			string errorResponse = null;

			var sw = Stopwatch.StartNew();

			// Any exception, including cancellation through ct, becomes error text instead of
			// escaping. This keeps the attempt record and the save below running.
			try {
				response = await httpClient.SendAsync(request, ct);
				if (!response.IsSuccessStatusCode)
					errorResponse = await response.Content.ReadAsStringAsync(ct);
			}
			catch (Exception ex) {
				errorResponse = ex.ToString();
			}

			notification.LastResponseTime = sw.Elapsed;
			// Delivery counts only with a success status. The status code stays null when no
			// response arrived.
			notification.Notified = response != null && response.IsSuccessStatusCode;
			notification.LastResponseStatusCodeOrNull = (int?)response?.StatusCode;

			// The old error blob id is remembered so that blob is removed only after the new state
			// has been saved.
			var blobToDelete = notification.LastErrorResponseBlobIdOrNull;
			if (errorResponse == null)
				notification.LastErrorResponseBlobIdOrNull = null;
			else {
				var blobId = Guid.NewGuid();
				await blobStorage.PutAsync(BlobStorageFolders.WebhookResponses, blobId, Constants.WebhookResponseEncoding.GetBytes(errorResponse));
				notification.LastErrorResponseBlobIdOrNull = blobId;
			}

			// Saving before deleting the old blob means a failed save never leaves the record
			// pointing at a blob that is already gone. A failed delete afterwards is only logged.
			await entitiesRepository.SaveChangesAsync();

			if (blobToDelete != null) {
				try {
					await blobStorage.DeleteAsync(BlobStorageFolders.WebhookResponses, blobToDelete.Value);
				}
				catch (Exception ex) {
					logger.LogWarning(EventIds.DanglingBlob, ex, $"Error deleting blob {BlobStorageFolders.WebhookResponses}/{blobToDelete.Value}, blob left dangling");
				}
			}

			if (!notification.Notified) {
				// Retry if notification failed
				throw new Exception("Notification failed: " + errorResponse);
			}
		}

		private async Task<WebhookEventModel> getOrderEventModelAsync(Guid orderId)
		{
			// The order is loaded without tracking because it is only read to build the payload.
			var order = await entitiesRepository.GetRequiredOrderAsync(orderId, trackResult: false);

			var model = new WebhookEventModel {
				Order = mc.ToModel2(order)
			};

			// The certificate is included only when the order has one, converted with
			// onlyPublicInformation set to false.
			if (order.CertificateId.HasValue) {
				var cert = await entitiesRepository.GetRequiredCertificateAsync(order.CertificateId.Value);
				model.Certificate = await scopedModelConverter.ToModel2Async(cert, onlyPublicInformation: false);
			}

			return model;
		}
	}
}
