/*
 * Hangfire job that delivers one stored webhook notification over HTTP and records the outcome on
 * it. runAsync loads the notification, skips it if it was already sent, resolves the
 * subscription's webhook settings and builds the event payload. Only document entities are
 * supported. It then sends the payload with an HttpClient named after the subscription id. Each
 * attempt updates the attempt count, response time, status code and success flag, stores any error
 * text in blob storage, and saves. A failed delivery then throws, so the Hangfire run ends as
 * failed.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.Webhooks;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Jobs
{
	public class SendWebhookNotificationJob : BaseJob
	{
		private readonly IHttpClientFactory clientFactory;
		private readonly EntitiesRepository entitiesRepository;
		private readonly ILogger<WebhookService> logger;
		private readonly SubscriptionCache subscriptionCache;
		private readonly BlobStorage blobStorage;
		private readonly ScopedModelConverter scopedModelConverter;
		private readonly IDataProtectionProvider dataProtectionProvider;

		public SendWebhookNotificationJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			IHttpClientFactory clientFactory,
			EntitiesRepository entitiesRepository,
			ILogger<WebhookService> logger,
			SubscriptionCache subscriptionCache,
			BlobStorage blobStorage,
			ScopedModelConverter scopedModelConverter,
			IDataProtectionProvider dataProtectionProvider
			) : base(
				loggerFactory,
				executionLocator)
		{
			this.clientFactory = clientFactory;
			this.entitiesRepository = entitiesRepository;
			this.logger = logger;
			this.subscriptionCache = subscriptionCache;
			this.blobStorage = blobStorage;
			this.scopedModelConverter = scopedModelConverter;
			this.dataProtectionProvider = dataProtectionProvider;
		}

		public static void Enqueue(Guid webhookNotificationId)
		{
			BackgroundJob.Enqueue<SendWebhookNotificationJob>(j => j.RunAsync(webhookNotificationId, JobCancellationToken.Null));
		}

		public Task RunAsync(Guid webhookNotificationId, IJobCancellationToken jct)
		{
			return base.RunAsync(
				webhookNotificationId.ToString(),
				jct,
				ct => runAsync(webhookNotificationId, ct));
		}

		private async Task runAsync(Guid webhookNotificationId, CancellationToken ct)
		{
			WebhookNotification notification = await entitiesRepository.GetRequiredWebhookNotificationAsync(webhookNotificationId);

			// This stops a duplicate send when the job runs again after an earlier attempt already
			// succeeded.
			if (notification.Notified)
			{
				logger.LogInformation("Aborting job because notification has already been sent");
				return;
			}

			Subscription sub = await subscriptionCache.GetAsync(notification.SubscriptionId);
			// This throws when webhooks are disabled for the subscription, before any payload is
			// built or attempt recorded.
			WebhookSettings webhookSettings = await getWebhookSettingsAsync(sub);

			WebhookEventModel eventInfo;
			switch (notification.EntityType)
			{
				case EntityTypes.Document:
					eventInfo = await getDocumentEventModelAsync(notification.EntityId);
					break;
				default:
					// Any entity type other than Document fails the job before an attempt is
					// recorded.
					throw new NotSupportedException($"Entity type not supported: {notification.EntityType}");
			}
			// The event type comes from the stored notification, not from the entity model.
			eventInfo.Type = notification.Type;

			HttpRequestMessage requestMessage = WebhookUtils.BuildRequest(eventInfo, webhookSettings, dataProtectionProvider);

			// Because the client name is the subscription id string, each subscription resolves
			// its own named client.
			HttpClient client = clientFactory.CreateClient(sub.Id.ToString());

			// This is set before sending, so the attempt time is saved even when the send throws.
			notification.DateLastAttempt = DateTimeOffset.Now;

			HttpResponseMessage? response = null;
			string? errorResponse = null;
			var sw = Stopwatch.StartNew();
			try
			{
				response = await client.SendAsync(requestMessage, ct);
				if (!response.IsSuccessStatusCode)
				{
					errorResponse = await response.Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex)
			{
				// Catching every exception, cancellation included, turns the failure into a
				// recorded attempt instead of aborting before the save.
				errorResponse = ex.ToString();
				// just to set Notified=false
			}

			// Elapsed covers the send and, for non-success responses, reading the error body.
			TimeSpan responseTime = sw.Elapsed;

			notification.Notified = response != null && response.IsSuccessStatusCode;
			notification.LastResponseTime = responseTime;
			// When no response was received, the status is stored as 0. For example, a timeout
			// gives Notified false, status 0 and Attempts one higher.
			notification.LastResponseStatusCode = response != null ? (int)response.StatusCode : 0;
			notification.Attempts++;

			if (errorResponse != null)
			{
				Guid blobId = Guid.NewGuid();
				// The error text goes under a fresh blob id in the webhook responses folder. Only
				// the latest blob id is kept on the notification.
				await blobStorage.PutAsync(BlobStorageFolders.WebhookResponses, blobId, Constants.WebhookResponseEncoding.GetBytes(errorResponse));
				notification.LastErrorResponseBlobId = blobId;
			}

			// This saves before the throw below, so the failed attempt's details persist.
			await entitiesRepository.SaveChangesAsync();

			if (!notification.Notified)
			{
				throw new Exception("Notification failed: " + errorResponse);
			}
		}

		private async Task<WebhookEventModel> getDocumentEventModelAsync(Guid documentId)
		{
			Document document = await entitiesRepository.GetRequiredDocumentAsync(documentId);
			var documentModel = await scopedModelConverter.ToModelAsync(document);
			return new WebhookEventModel
			{
				Document = documentModel,
			};
		}

		private Task<WebhookSettings> getWebhookSettingsAsync(Subscription subscription)
		{
			if (!subscription.IsWebhookEnabled)
			{
				throw new InvalidOperationException("The subscription of the given object does not have a webhook configured");
			}
			// The settings are read synchronously; Task.FromResult only fits the awaited call
			// site.
			return Task.FromResult(subscription.WebhookSettings);
		}
	}
}
