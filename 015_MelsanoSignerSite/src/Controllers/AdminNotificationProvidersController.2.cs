/*
 * Provides admin endpoints, all under the SystemSettings permission, to list notification provider
 * entries and to reorder or enable them per notification channel. Each action forwards the route
 * values, the body and the request's cancellation token to NotificationProviderEntryService. It
 * then returns that service's result, or no body.
 */
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// REST API for managing notification provider entries (canais e ordem).
/// </summary>
[ApiController]
[Route("api/admin/notification-providers")]
public class AdminNotificationProvidersController : BusinessController
{
    private NotificationProviderEntryService providerEntryService;

    public AdminNotificationProvidersController(
        BusinessService businessService,
        NotificationProviderEntryService providerEntryService
    ) : base(businessService)
    {
        this.providerEntryService = providerEntryService;
    }

    [HttpGet]
    [RequirePermission(Permissions.SystemSettings)]
    public async Task<List<NotificationProviderEntryModel>> GetAllAsync(
        CancellationToken ct)
    {
        var result = await providerEntryService.GetAllProviderEntriesAsync(ct);
        return result;
    }

    /// <summary>
    /// The channel route segment binds to the NotificationChannel enum, and the body is the list of
    /// reorder items for that channel.
    /// </summary>
    [HttpPut("{channel}/reorder")]
    [RequirePermission(Permissions.SystemSettings)]
    public async Task ReorderAsync(
        NotificationChannel channel,
        List<NotificationProviderEntryReorderItem> items,
        CancellationToken ct)
    {
        await providerEntryService.ReorderAsync(channel, items, ct);
    }

    /// <summary>
    /// Because of the guid constraint, an id segment that is not a GUID does not match this route.
    /// </summary>
    [HttpPut("{channel}/{id:guid}/enabled")]
    [RequirePermission(Permissions.SystemSettings)]
    public async Task SetEnabledAsync(
        NotificationChannel channel,
        Guid id,
        NotificationProviderSetEnabledRequest request,
        CancellationToken ct)
    {
        // Only IsEnabled is read from the request body.
        await providerEntryService.SetEnabledAsync(channel, id, request.IsEnabled, ct);
    }
}
