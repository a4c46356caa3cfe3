/*
 * Handles anonymous unsubscribe links by decoding the query ticket into a recipient and recording
 * that recipient as blocked, along with the caller's IP address. The outcome is reported by
 * redirecting to the result route, whose flag picks a localized message.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Controllers
{
	[AllowAnonymous]
	public class UnsubscribeController : BusinessController
	{
		private const string ResultPath = "/unsubscribed";

        private readonly UnsubscribeService unsubscribeService;
        private readonly BlockedRecipientService blockedRecipientService;
        private readonly CustomLocalizerService customLocalizerService;

        private readonly ILogger<UnsubscribeController> logger;

        public UnsubscribeController(
            BusinessService businessService,
            UnsubscribeService unsubscribeService,
            BlockedRecipientService blockedRecipientService,
            CustomLocalizerService customLocalizerService,
            ILogger<UnsubscribeController> logger
		)
			: base(businessService)
		{
            this.unsubscribeService = unsubscribeService;
            this.blockedRecipientService = blockedRecipientService;
            this.customLocalizerService = customLocalizerService;

			this.logger = logger;
		}

		[Route("/unsubscribe")]
		public async Task<IActionResult> Unsubscribe([FromQuery] string t)
		{
			// An empty ticket gets a plain-text 200 response instead of a redirect.
			if (string.IsNullOrEmpty(t))
			{
				return Ok("Invalid URL");
			}
			
			try
			{
				var unsubscription = unsubscribeService.DecodeTicket(t);
				// A ticket that decodes to null is rejected the same way, with "(t)" setting it
				// apart from the empty case.
				if (unsubscription == null)
				{
					return Ok("Invalid URL (t)");
				}

				await blockedRecipientService.CreateAsync(unsubscription.Recipient, RemoteIpAddress);

				return Redirect($"{ResultPath}?r=true");
			}
			catch (Exception ex)
			{
				// Any exception from decoding or blocking is logged with the raw ticket and IP,
				// then reported through r=false.
				logger.LogError(ex, $"Error unsubscribing {t} from {RemoteIpAddress}");

                return Redirect($"{ResultPath}?r=false");
			}
		}

		[Route(ResultPath)]
		public string UnsubscribeResult([FromQuery] bool r)
		{
			// A missing r binds to false, so it shows the error message.
			return customLocalizerService.GetOrDefault(Api.CustomLocalizers.Core, r ?  "UnsubscribeSuccess" : "UnsubscribeError");
        }
	}
}
