/*
 * Admin HTTP API for notification provider entries, grouped by notification channel. It supports
 * listing, a catalog of provider types, a per-channel summary, paged error lists, create, read,
 * update and delete, revert, test, reorder and enable/disable. Each action requires
 * ManageNotificationProviders and passes straight through to NotificationProviderEntryService,
 * which holds all the logic and state. Apart from GetCatalog, every action forwards the request's
 * CancellationToken, so an aborted HTTP request can cancel the service work.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/admin/notification-providers")]
    public class AdminNotificationProvidersController : BusinessController
    {
        #region fields

        /// <summary>
        /// The only dependency; each action below is a one-call delegation to it.
        /// </summary>
        private NotificationProviderEntryService _providerEntryService;

        #endregion fields

        #region constructor

        public AdminNotificationProvidersController(BusinessService businessService,
            NotificationProviderEntryService providerEntryService) : base(businessService)
        {
            _providerEntryService = providerEntryService;
        }

        #endregion constructor

        #region actions

        /// <summary>
        /// Lists every provider entry across channels.
        /// </summary>
        [HttpGet()]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<List<NotificationProviderEntryModel>> GetAllAsync(CancellationToken ct)
        {
            var providers = await _providerEntryService.GetAllProviderEntriesAsync(ct);

            return providers;
        }

        /// <summary>
        /// Synchronous and without a cancellation token; the catalog comes from the service without
        /// any awaited work.
        /// </summary>
        [HttpGet("catalog")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public NotificationProviderCatalogModel GetCatalog()
        {
            var catalog = _providerEntryService.GetCatalog();

            return catalog;
        }

        /// <summary>
        /// Returns one summary item per channel, as produced by the service.
        /// </summary>
        [HttpGet("summary")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<List<NotificationChannelSummaryModel>> GetSummaryAsync(CancellationToken ct)
        {
            return await _providerEntryService.GetSummaryAsync(ct);
        }

        /// <summary>
        /// beforeDate, beforeId and limit are optional query values. They are forwarded unchanged,
        /// and null when absent, so the service sets the page size and starting point.
        /// </summary>
        [HttpGet("{channel}/errors")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<NotificationErrorPageModel> GetErrorsAsync(
            NotificationChannel channel,
            [FromQuery] DateTimeOffset? beforeDate,
            [FromQuery] Guid? beforeId,
            [FromQuery] int? limit,
            CancellationToken ct)
        {
            return await _providerEntryService.GetErrorsAsync(channel, beforeDate, beforeId, limit, ct);
        }

        /// <summary>
        /// The :guid constraint means a second segment that is not a GUID does not match this
        /// route.
        /// </summary>
        [HttpGet("{channel}/{id:guid}")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<NotificationProviderDetailsModel> GetDetailsAsync(
            NotificationChannel channel, Guid id, CancellationToken ct)
        {
            var model = await _providerEntryService.GetDetailsAsync(channel, id, ct);

            return model;
        }

        /// <summary>
        /// Creates a new entry under the channel in the route and returns its details.
        /// </summary>
        [HttpPost("{channel}")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<NotificationProviderDetailsModel> CreateAsync(
            NotificationChannel channel, NotificationProviderSaveRequest request, CancellationToken ct)
        {
            var model = await _providerEntryService.CreateAsync(channel, request, ct);

            return model;
        }

        /// <summary>
        /// The channel and id come from the route and the new values from the body.
        /// </summary>
        [HttpPut("{channel}/{id:guid}")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<NotificationProviderDetailsModel> UpdateAsync(
            NotificationChannel channel, Guid id, NotificationProviderSaveRequest request, CancellationToken ct)
        {
            var model = await _providerEntryService.UpdateAsync(channel, id, request, ct);

            return model;
        }

        /// <summary>
        /// Returns no body; success is shown only by the status code.
        /// </summary>
        [HttpDelete("{channel}/{id:guid}")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task DeleteAsync(NotificationChannel channel, Guid id, CancellationToken ct)
        {
            await _providerEntryService.DeleteAsync(channel, id, ct);
        }

        /// <summary>
        /// Returns the entry's details after the revert.
        /// </summary>
        [HttpPost("{channel}/{id:guid}/revert")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<NotificationProviderDetailsModel> RevertAsync(
            NotificationChannel channel, Guid id, CancellationToken ct)
        {
            return await _providerEntryService.RevertAsync(channel, id, ct);
        }

        /// <summary>
        /// Tests settings sent in the body against the channel; no stored entry id is involved.
        /// </summary>
        [HttpPost("{channel}/test")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task<NotificationProviderTestResult> TestAsync(
            NotificationChannel channel, NotificationProviderTestRequest request, CancellationToken ct)
        {
            var model = await _providerEntryService.TestAsync(channel, request, ct);

            return model;
        }

        /// <summary>
        /// The new order arrives as a list of items in the body and is applied to the one channel
        /// in the route.
        /// </summary>
        [HttpPut("{channel}/reorder")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task ReorderAsync(NotificationChannel channel, List<NotificationProviderEntryReorderItem> items, CancellationToken ct)
        {
            await _providerEntryService.ReorderAsync(channel, items, ct);
        }

        [HttpPut("{channel}/{id:guid}/enabled")]
        [RequirePermission(Permissions.ManageNotificationProviders)]
        public async Task SetEnabledAsync(
            NotificationChannel channel, Guid id, NotificationProviderSetEnabledRequest request, CancellationToken ct)
        {
            // Only the IsEnabled value of the body is forwarded.
            await _providerEntryService.SetEnabledAsync(channel, id, request.IsEnabled, ct);
        }

        #endregion actions
    }
}
