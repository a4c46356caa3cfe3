/*
 * Lets callers page through the webhook notifications sent for an application and fetch the stored
 * error response of a single notification. Both actions resolve the owning entity first and
 * require the view-webhooks permission on it before reading anything. For listing, the owning
 * entity is the application, loaded by id. For a response, it is the notification's application.
 * The response body is read from blob storage under the webhook-responses folder, then decoded to
 * text with a shared encoding constant.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route( "api/webhook-notifications" )]
public class WebhookNotificationsController : ControllerBase
{
    private readonly Services.BlobStorage blobStorage;
    private readonly IAuthorizationService authService;
    private readonly WebhookNotificationRepository webhookNotificationRepository;
    private readonly BusinessService businessService;

    public WebhookNotificationsController( Services.BlobStorage blobStorage, IAuthorizationService authService, WebhookNotificationRepository webhookNotificationRepository, BusinessService businessService )
    {
        this.blobStorage = blobStorage;
        this.authService = authService;
        this.webhookNotificationRepository = webhookNotificationRepository;
        this.businessService = businessService;
    }

    [HttpGet("{applicationId}")]
    public async Task<PaginatedSearchResponse<WebhookNotificationSummary>> ListNotificationsByApplication( Guid applicationId, [FromQuery] PaginatedSearchParams searchParams )
    {
        // The application is loaded first so the permission check runs against that entity and not
        // just its id.
        var app = await businessService.GetApplicationAsync( applicationId );
        
        await authService.RequirePermissionAsync( User, app, Permissions.AP15_ViewWebhooks );

        // Results are limited to the application resolved above, with paging taken from the query
        // string.
        return await webhookNotificationRepository.ListPaginatedAsync( app, searchParams );
    }

    [HttpGet("{notificationId}/response")]
    public async Task<IActionResult> GetResponse( Guid notificationId )
    {
        var notification = await webhookNotificationRepository.SelectRequiredByIdAsync( notificationId );
        // The check targets the subscription of the notification's application, so access follows
        // whoever owns that application.
        await authService.RequirePermissionAsync( User, notification.Application.SubscriptionSpecifier, Permissions.AP15_ViewWebhooks);
        
        var responseData = await blobStorage.GetIfExistsAsync( BlobStorageFolders.WebhookResponses, notification.LastErrorResponseBlobId );
        // A blob that does not exist yields 404 rather than an empty body.
        if (responseData == null)
            return NotFound();
        
        // JsonResult serializes the decoded text as a JSON string, so the client gets the stored
        // body quoted and escaped rather than as raw JSON.
        return new JsonResult(Constants.WebhookResponseEncoding.GetString(responseData));
    }
}
