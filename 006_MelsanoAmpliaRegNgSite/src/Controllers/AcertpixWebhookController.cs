/*
 * Exposes a POST endpoint that takes an Acertpix webhook payload and passes its Analise and
 * Produto values to AcertpixService for processing. The controller keeps no state of its own and
 * sends no response body.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Webhooks.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    [ApiController]
    [Route("api/acertpix-webhook")]
    public class AcertpixWebhookController : ControllerBase
    {
        private readonly AcertpixService _acertpixService;

        public AcertpixWebhookController(AcertpixService acertpixService)
        {
            _acertpixService = acertpixService;
        }

        /// <summary>
        /// Because of [ApiController], the payload is bound from the JSON body, and an invalid
        /// model gets a 400 response before this method runs.
        /// </summary>
        [HttpPost]
        [RequirePermission(Api.Permissions.Activity, true)]
        public async Task ProcessWebhook(AcertpixWebhookPayload payload)
        {
            // An exception from the service propagates and fails the request. Otherwise the
            // Task-returning action ends with an empty 200 response.
            await _acertpixService.ProcessWebhookAsync(
                payload.Analise, payload.Produto);
        }
    }
}
