/*
 * Handles the webhook side of applications. It queues pending notification entities for events,
 * reads and replaces webhook settings, and reveals the protected secret. Secrets are stored and
 * read through the data protection provider. Notifications are only added to the repository here,
 * so the caller's save persists them.
 */
using System;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class WebhookService : IWebhookService
    {
        private readonly EntitiesRepository entitiesRepository;
        
        private readonly Microsoft.AspNetCore.DataProtection.IDataProtectionProvider dataProtectionProvider;
        
        private readonly ITimeProvider timeProvider;
        private readonly RequestContext requestContext;
        private readonly AppDbContext dbContext;

        public WebhookService(
            EntitiesRepository entitiesRepository,
            Microsoft.AspNetCore.DataProtection.IDataProtectionProvider dataProtectionProvider,
            ITimeProvider timeProvider,
            RequestContext requestContext,
            AppDbContext dbContext)
        {
            this.entitiesRepository = entitiesRepository;
            this.dataProtectionProvider = dataProtectionProvider;
            this.timeProvider = timeProvider;
            this.requestContext = requestContext;
            this.dbContext = dbContext;
        }

        public async Task CreatePendingNotificationIfRequiredAsync(Guid agentId, WebhookEventTypes type, Guid entityId)
        {
            // Only agents that are Applications can receive webhooks. Any other agent type is
            // ignored without an error.
            var agent = await entitiesRepository.GetRequiredAgentAsync(agentId);
            if (agent is Application app)
            {
                CreatePendingNotificationIfRequired(app, type, entityId);
            }
        }
        
        public void CreatePendingNotificationIfRequired(Application app, WebhookEventTypes type, Guid entityId)
        {
            // Nothing is created while the application's webhook is disabled.
            if (app.IsWebhookEnabled)
            {
                // The entity type comes from getEntityType, so an unsupported event type throws
                // before the notification is added.
                var notification = new WebhookNotification
                {
                    Id = entitiesRepository.CreateId(),
                    Type = type,
                    EntityType = getEntityType(type),
                    EntityId = entityId,
                    DateEmitted = timeProvider.Now,
                    ApplicationId = app.Id,
                };

                // AddEntity does not save here; the notification is persisted by the caller's next
                // save.
                entitiesRepository.AddEntity(notification);
            }
        }
        
        public WebhookSettings GetSettings(Application app)
            => app.GetWebhookSettings();

        public async Task<WebhookSettings> UpdateSettingsAsync(Application app, WebhookSettingsRequest request)
        {
            // All three settings fields are replaced from the request, so a field left unset in
            // the request clears the stored value.
            var settings = new WebhookSettings
            {
                AuthType = request.AuthType,
                Enabled = request.Enabled,
                Url = request.Url,
            };
                
            app.SetWebhookSettings(settings);
            // The secret is stored through the data protection provider. The returned settings
            // object does not include it.
            app.SetWebhookSecret(request.Secret, dataProtectionProvider);
            await entitiesRepository.SaveChangesAsync();

            return settings;
        }

        /// <summary>
        /// SendSmsFailure maps to Token, OrderStatusChanged maps to OrderStatusTransition, and the
        /// listed order events map to Order. Any other value throws NotSupportedException.
        /// </summary>
        private static EntityTypes getEntityType(WebhookEventTypes type) => type switch
        {
            WebhookEventTypes.SendSmsFailure => EntityTypes.Token,
            
            WebhookEventTypes.ConfirmOrder => EntityTypes.Order,
            WebhookEventTypes.RejectOrder => EntityTypes.Order,
            WebhookEventTypes.ExpireOrder => EntityTypes.Order,
            WebhookEventTypes.OrderStatusChanged => EntityTypes.OrderStatusTransition,
            WebhookEventTypes.OrderVideoIdentificationCompleted or WebhookEventTypes.OrderPreValidationCompleted
                or WebhookEventTypes.OrderVideoConferenceAllowed or WebhookEventTypes.OrderPendingSafCheck => EntityTypes.Order,

            _ => throw new NotSupportedException($"Unsupported webhook event type: {type}"),
        };

        public async Task<WebhookSettingsSecretResponse> GetWebhookSecretAsync(Application app)
        {
            // Reading the secret is recorded as a GetWebhookSecret event under the current
            // request's agent.
            entitiesRepository.AddEvent(
                requestContext.Agent,
                EventTypes.GetWebhookSecret,
                app);
            // The event is saved before the secret is unprotected and returned, so if the save
            // fails the secret is not revealed.
            await dbContext.SaveChangesAsync();

            return new WebhookSettingsSecretResponse { Secret = app.GetWebhookUnprotectedSecret(dataProtectionProvider) };
        }
    }
}
