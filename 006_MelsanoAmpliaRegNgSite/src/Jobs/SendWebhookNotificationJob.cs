/*
 * A Hangfire background job that delivers one stored webhook notification to its application's
 * configured endpoint and records the outcome. Enqueue schedules RunAsync by notification id, and
 * RunAsync hands runAsync to the BaseJob runner. runAsync loads the notification and stops if it
 * was already delivered. Otherwise it builds an event model from the order or order status
 * transition it points to, and sends it with the application's webhook settings and unprotected
 * secret. It then updates the attempt fields, stores any error text in blob storage, and saves
 * before deleting the replaced error blob. It throws when delivery failed, so the job itself ends
 * in failure.
 */
using Hangfire;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net.Http;

namespace Melsano.AmpliaRegNg.Site.Jobs {
    public class SendWebhookNotificationJob : BaseJob {
        private readonly IHttpClientFactory clientFactory;
        private readonly AppDbContext dbContext;
        private readonly ILogger<WebhookService> logger;
        private readonly BlobStorage blobStorage;
        private readonly ModelConverter mc;
        private readonly OrderRepository orderRepository;
        private readonly OrderService orderService;
        private readonly WebhookService webhookService;
        private readonly WebhookNotificationRepository webhookNotificationRepository;
        private readonly IDataProtectionProvider dataProtectionProvider;

        public SendWebhookNotificationJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
            IHttpClientFactory clientFactory, AppDbContext dbContext, ILogger<WebhookService> logger,
            BlobStorage blobStorage, ModelConverter mc, OrderRepository orderRepository, OrderService orderService,
            WebhookService webhookService, WebhookNotificationRepository webhookNotificationRepository,
            IDataProtectionProvider dataProtectionProvider)
            : base(loggerFactory, executionLocator) {
            this.clientFactory = clientFactory;
            this.dbContext = dbContext;
            this.logger = logger;
            this.blobStorage = blobStorage;
            this.mc = mc;
            this.orderRepository = orderRepository;
            this.orderService = orderService;
            this.webhookService = webhookService;
            this.webhookNotificationRepository = webhookNotificationRepository;
            this.dataProtectionProvider = dataProtectionProvider;
        }

        public static void Enqueue(Guid webhookNotificationId) {
            // Only the id is serialized into the job; the null token is a placeholder that
            // Hangfire replaces with the real cancellation token when it runs the job.
            BackgroundJob.Enqueue<SendWebhookNotificationJob>(j => j.RunAsync(webhookNotificationId, JobCancellationToken.Null));
        }

        public Task RunAsync(Guid webhookNotificationId, IJobCancellationToken jct) {
            // The id string is passed to the base runner alongside the work delegate, so each run
            // is tied to one notification.
            return base.RunAsync(webhookNotificationId.ToString(), jct, ct => runAsync(webhookNotificationId, ct), true);
        }

        private async Task runAsync(Guid webhookNotificationId, CancellationToken ct) {
            // The notification's attempt fields are changed later and persisted by
            // dbContext.SaveChangesAsync, so the notification has to be tracked by that same
            // context for those changes to be written.
            WebhookNotification notification = await webhookNotificationRepository.SelectByIdAsync(webhookNotificationId)
                ?? throw new Exception($"Webhook notification not found: {webhookNotificationId}");

            // A duplicate or re-run job for a notification that already succeeded returns here
            // without sending again, which keeps repeated runs from delivering twice.
            if (notification.Notified) {
                logger.LogInformation("Aborting job because notification has already been sent");
                return;
            }


            // Settings and secret are resolved before any request is sent. If the application has
            // no enabled webhook, the job throws here and Attempts and DateLastAttempt stay
            // untouched.
            WebhookSettings webhookSettings = getWebhookSettings(notification.Application);
            string webhookSecret = notification.Application.GetWebhookUnprotectedSecret(dataProtectionProvider);

            WebhookEventModel model;
            // Only these entity-type and event-type pairs are accepted. For example, EntityType
            // Order with event type OrderStatusTransition falls into the inner default and throws
            // NotSupportedException before anything is sent or saved.
            switch (notification.EntityType) {
                case EntityTypes.Order:
                    switch (notification.Type) {
                        case WebhookEventTypes.OrderVideoIdentificationCompleted:
                            model = await getOrderVideoIdentificationCompletedEventModelAsync(notification.EntityId);
                            break;
                        case WebhookEventTypes.OrderPreValidationCompleted:
                            model = await getOrderPreValidationCompletedEventModelAsync(notification.EntityId);
                            break;
                        case WebhookEventTypes.OrderVideoConferenceAllowed:
                            model = await getOrderVideoConferenceAllowedEventModelAsync(notification.EntityId);
                            break;
                        default:
                            throw new NotSupportedException($"Entity type and webhook event type mismatch: {notification.EntityType} - {notification.Type}");
                    }
                    break;
                case EntityTypes.OrderStatusTransition:
                    switch (notification.Type) {
                        case WebhookEventTypes.OrderStatusTransition:
                            model = await getOrderStatusTransitionEventModelAsync(notification.EntityId);
                            break;
                        default:
                            throw new NotSupportedException($"Entity type and webhook event type mismatch: {notification.EntityType} - {notification.Type}");
                    }
                    break;
                default:
                    throw new NotSupportedException($"Entity type and webhook event type mismatch: {notification.EntityType} - {notification.Type}");
            }
            // The builder methods leave Type unset, so it is copied from the notification before
            // the request is built.
            model.Type = notification.Type;

            // Build the request
            HttpRequestMessage request = WebhookUtils.BuildRequest(
                model, webhookSettings, webhookSecret);

            // Send the request
            HttpClient client = clientFactory.CreateClient($"WebhookNotification:{notification.Application.Id}");
            // The timestamp marks the start of the attempt, taken before sending. The HTTP client
            // above is named per application id, so each application gets its own named client
            // configuration.
            notification.DateLastAttempt = DateTimeOffset.Now;
            HttpResponseMessage response = null;
            string errorResponse = null;
            Stopwatch sw = Stopwatch.StartNew();
            try {
                response = await client.SendAsync(request, ct);
                if (!response.IsSuccessStatusCode) {
                    errorResponse = await response.Content.ReadAsStringAsync(ct);
                }
            } catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested) {
                errorResponse = ex.ToString();
            }
            // The measured time covers the send and, on a non-success status, the reading of the
            // error body.
            TimeSpan lastResponseTime = sw.Elapsed;
            // Notified becomes true only for a success status. When an exception left no response,
            // the status code is stored as 0.
            notification.Notified = (response != null) && response.IsSuccessStatusCode;
            notification.LastResponseTime = lastResponseTime;
            notification.LastResponseStatusCode = (response != null) ? (int)response.StatusCode : 0;
            // Every completed attempt is counted, whether it succeeded or failed.
            notification.Attempts += 1;

            // If there's an error response, upload it to blob storage and overwrite the previous one, if any
            Guid? previousErrorReponseBlobId = null;
            // errorResponse holds either a non-success body or an exception's text. The new blob
            // is written under a fresh id before saving, so the stored reference never points to a
            // missing blob. On success nothing is written, and the previous error reference is
            // kept.
            if (errorResponse != null) {
                Guid blobId = Guid.NewGuid();
                await blobStorage.PutAsync(BlobStorageFolders.WebhookResponses, blobId,
                    Constants.WebhookResponseEncoding.GetBytes(errorResponse));
                // The old blob id is captured only when one was recorded, so it can be deleted
                // after the new reference is saved.
                previousErrorReponseBlobId = (notification.HasLastErrorResponse) ? notification.LastErrorResponseBlobId : null;
                notification.LastErrorResponseBlobId = blobId;
            }
            
            // Save the notification
            await dbContext.SaveChangesAsync(ct);

            // Remove the replaced error response from blob storage only after the changes have been saved
            if (previousErrorReponseBlobId.HasValue) {
                // A failed delete is logged rather than thrown. This keeps an already saved
                // outcome from turning the job into a failure, at the cost of leaving the old blob
                // behind.
                try {
                    await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.WebhookResponses, previousErrorReponseBlobId.Value);
                } catch (Exception ex) {
                    logger.LogError(ex, "Error removing previous error response blob {BlobId}", previousErrorReponseBlobId.Value);
                }
            }

            if (!notification.Notified) {
                // The attempt has already been persisted, so throwing here only marks this job run
                // as failed, with the error text in the message.
                throw new Exception($"Notification failed: {errorResponse}");
            }
        }

        private async Task<WebhookEventModel> getOrderStatusTransitionEventModelAsync(Guid id) {
            // A missing transition raises a plain Exception, whereas the order-based builders
            // below raise an ApiException with OrderNotFound.
            OrderStatusTransition ost = await orderRepository.SelectTransitionsByIdAsync(id)
                ?? throw new Exception($"Order status transition not found: {id}");
            return new WebhookEventModel() {
                OrderStatusTransitionModel = mc.ToModel(ost),
            };
        }

        private async Task<WebhookEventModel> getOrderVideoIdentificationCompletedEventModelAsync(Guid id) {
            Order order = await orderRepository.SelectByIdAsync(id)
                ?? throw new ApiException(ErrorCodes.OrderNotFound, $"Order {id} not found");
            return new WebhookEventModel() {
                VideoIdentificationCompletedModel = await orderService.GetVideoIdentificationCompletedModelAsync(order)
            };
        }

        private async Task<WebhookEventModel> getOrderPreValidationCompletedEventModelAsync(Guid id) {
            Order order = await orderRepository.SelectByIdAsync(id)
                ?? throw new ApiException(ErrorCodes.OrderNotFound, $"Order {id} not found");
            // The payload carries only the order number.
            return new WebhookEventModel() {
                PreValidationCompletedModel = new PreValidationCompletedModel() {
                    Number = order.Number,
                }
            };
        }

        private async Task<WebhookEventModel> getOrderVideoConferenceAllowedEventModelAsync(Guid id) {
            Order order = await orderRepository.SelectByIdAsync(id)
                ?? throw new ApiException(ErrorCodes.OrderNotFound, $"Order {id} not found");
            // As with pre-validation, only the order number is sent.
            return new WebhookEventModel() {
                VideoConferenceAllowedModel = new VideoConferenceAllowedModel() {
                    Number = order.Number,
                }
            };
        }

        private WebhookSettings getWebhookSettings(Application application) {
            WebhookSettings settings = webhookService.GetSettings(application);
            // The null-conditional comparison rejects both a missing settings object and settings
            // whose Enabled is not true.
            if (settings?.Enabled != true) {
                throw new InvalidOperationException("The application of the given object does not have a webhook configured");
            }
            return settings;
        }
    }
}
