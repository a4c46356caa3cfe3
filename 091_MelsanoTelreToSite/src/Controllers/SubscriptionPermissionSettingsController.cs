/*
 * Manages per-subscription permission settings under
 * api/subscriptions/{subscriptionId}/permissions, guarded by ManageSettings with onBehalf set.
 * Reads load the subscription from EntitiesRepository by the route id. Updates go through
 * SubscriptionPermissionSettingsService with that id. Both paths then build the response with the
 * same service getter, which yields a SettingsStateModel holding Current and Default values.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers
{
    /// <summary>
    /// Derives from ControllerBase, not BusinessController, so the target subscription comes only
    /// from the route parameter.
    /// </summary>
    [ApiController]
    [RequirePermission(Permissions.ManageSettings, onBehalf: true)]
    [Route("api/subscriptions/{subscriptionId}/permissions")]
    public class SubscriptionPermissionSettingsController : ControllerBase
    {
        private readonly EntitiesRepository _entitiesRepository;
        private readonly SubscriptionPermissionSettingsService _service;

        public SubscriptionPermissionSettingsController(
            EntitiesRepository entitiesRepository,
            SubscriptionPermissionSettingsService service)
        {
            _entitiesRepository = entitiesRepository;
            _service = service;
        }

        #region Timestamp


        [HttpGet("timestamp")]
        public async Task<SettingsStateModel<TimestampPermissionSettingsModel>> GetTimestamp(Guid subscriptionId)
        {
            var sub = await _entitiesRepository.GetRequiredSubscriptionAsync(subscriptionId);
            return _service.GetTimestampPermissionSettings(sub);
        }

        /// <summary>
        /// The update service method returns the saved subscription, and the response is rebuilt
        /// from it, so the client sees the stored values.
        /// </summary>
        [HttpPut("timestamp")]
        public async Task<SettingsStateModel<TimestampPermissionSettingsModel>> UpdateTimestamp(
            Guid subscriptionId,
            TimestampPermissionSettingsModel request)
        {
            var sub = await _service.UpdateTimestampTierPermissionAsync(subscriptionId, request);
            return _service.GetTimestampPermissionSettings(sub);
        }
        #endregion

        /// <summary>
        /// A bare HttpGet maps to the permissions route itself; this action and the PUT below cover
        /// the bio session and video identification flags.
        /// </summary>
        [HttpGet]
        public async Task<SettingsStateModel<SubscriptionPermissionSettingsModel>> Get(Guid subscriptionId)
        {
            var sub = await _entitiesRepository.GetRequiredSubscriptionAsync(subscriptionId);
            return _service.GetSubscriptionPermissionSettings(sub);
        }

        [HttpPut]
        public async Task<SettingsStateModel<SubscriptionPermissionSettingsModel>> Update(
            Guid subscriptionId,
            SubscriptionPermissionSettingsModel request)
        {
            var sub = await _service.UpdatePermissionsAsync(subscriptionId, request);
            return _service.GetSubscriptionPermissionSettings(sub);
        }
    }
}
