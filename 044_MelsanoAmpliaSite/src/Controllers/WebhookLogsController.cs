/*
 * Lists webhook notifications as paginated audit data and returns the stored response of a single
 * notification. Both require ViewAuditLogs: the list checks it through an attribute, and the
 * single item checks it against the loaded entity.
 */
using Melsano.Spa.Engine.Authorization;
using Melsano.Amplia.Site.Authorization;
using Melsano.Spa.Api;

namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.Webhooks;

[ApiController]
public class WebhookLogsController(
	BusinessService businessService,
	IAuthorizationService authService) : BusinessController(businessService)
{
	/// <summary>
	/// The attribute enforces the permission before the action runs, without reference to any
	/// entity.
	/// </summary>
	[RequirePermission(Permissions.ViewAuditLogs)]
	[HttpGet("api/webhook-notifications")]
	public async Task<PaginatedSearchResponse<WebhookNotificationSummary>> ListWebhookNotifications(
		[FromQuery]PaginatedSearchParams searchParams) 
	{
		return await BusinessService.ListWebhookNotificationsAsync(searchParams);
	}

	[HttpGet("api/webhook-notifications/{id}/response")]
	public async Task<IActionResult> GetWebhookNotificationsResponse([FromRoute]Guid id) 
	{
		Site.Entities.WebhookNotification webhookNotification = await BusinessService.GetWebhookNotificationAsync(id);
		// Authorization runs on the loaded notification, so the check can take that specific
		// entity into account.
		await authService.RequirePermissionAsync(User, webhookNotification, Permissions.ViewAuditLogs);

		string response =  await BusinessService.GetWebhookNotificationResponseAsync(webhookNotification);
			
		// Json serializes the string as a JSON string value, so the client receives it quoted and
		// escaped.
		return Json(response);
	}
}
