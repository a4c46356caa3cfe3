/*
 * Offers a single endpoint that saves the general settings sent in the request body through
 * SettingService, guarded by the ManageGeneralSettings permission.
 */
using System;

using Melsano.Signer.Site.Authorization;

using Microsoft.AspNetCore.Mvc;
using Permissions = Melsano.Signer.Api.Permissions;
using Request = Melsano.Signer.Api.Settings;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/settings")]
    public class SettingsController : BusinessController
    {
        private readonly SettingService settingService;

        public SettingsController(BusinessService businessService, SettingService settingService) : base(businessService)
        {
            this.settingService = settingService;
        }

        /// <summary>
        /// Request is an alias for Melsano.Signer.Api.Settings, so GeneralSettings is the API's
        /// request type; nothing is returned on success.
        /// </summary>
        [HttpPost("general")]
        [RequirePermission(Permissions.ManageGeneralSettings, true)]
        public async Task UpdateGeneralSettings(Request.GeneralSettings request)
        {
            await settingService.UpdateGeneralSettingsAsync(request);
        }
    }
}
