/*
 * Declares async and sync ways to create a pending webhook notification when required. The async
 * form takes an agent id and the sync form an Application.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services;

public interface IWebhookService
{
    Task CreatePendingNotificationIfRequiredAsync(
        Guid agentId, 
        WebhookEventTypes type,
        Guid entityId
    );

    void CreatePendingNotificationIfRequired(
        Application app,
        WebhookEventTypes type,
        Guid entityId
    );
}
