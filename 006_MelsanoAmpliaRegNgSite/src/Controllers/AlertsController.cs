/*
 * Serves api/alerts by reading the current order count from the injected AlertCache and wrapping
 * it in an AlertModel.
 */
using Melsano.AmpliaRegNg.Api.Alerts;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    [Route("api/alerts")]
    [ApiController]
    public class AlertsController : ControllerBase
    {
        private readonly AlertCache alertCache;

        public AlertsController(AlertCache alertCache)
        {
            this.alertCache = alertCache;
        }

        /// <summary>
        /// This action has no HTTP verb attribute, so it answers any method on the route.
        /// </summary>
        public AlertModel Get()
        {
            // The cache is read at call time, so the count is whatever AlertCache holds at that
            // moment.
            return new AlertModel
            {
                OrderCount = this.alertCache.Cache.OrderCount
            };
        }
    }
}
