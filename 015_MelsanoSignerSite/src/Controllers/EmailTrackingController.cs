/*
 * Serves the anonymous endpoints embedded in tracking emails: /timage answers with a one-pixel GIF
 * and /trdir sends a click on to its target link. Each first records the hit with the tracking
 * service, tagged with the caller's IP address. Any failure while recording is logged and
 * swallowed, so recording never stops the image or the redirect from being answered.
 */
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers
{
    [AllowAnonymous]
    public class EmailTrackingController : BusinessController
    {
        readonly ILogger<EmailTrackingController> logger;
        readonly IResourceLoader resourceLoader;
        readonly EmailTrackingService emailTrackingService;
        public EmailTrackingController(BusinessService businessService, ILogger<EmailTrackingController> logger, IResourceLoader resourceLoader, EmailTrackingService emailTrackingService) : base(businessService)
        {
            this.logger = logger;
            this.resourceLoader = resourceLoader;
            this.emailTrackingService = emailTrackingService;
        }

        [Route("/timage")]
        public async Task<IActionResult> TrackingImage([FromQuery] Guid? t, [FromQuery] string? n)
        {
            try
            {
                // Without a t value nothing is recorded, but the pixel is still returned.
                if ( t.HasValue )
                {
                    await emailTrackingService.SavePixelAsync( t.Value, n, RemoteIpAddress );

                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error tracking {t} and {n}");
            }

            var pixelGif = resourceLoader.GetFile("Images.pixel.gif");
            return File(pixelGif, "image/gif");

        }

        [Route("/trdir")]
        public async Task<IActionResult> TrackingRedirect([FromQuery] string? l, [FromQuery] string? n, [FromQuery] string? t)
        {
            try
            {
                if ( !string.IsNullOrEmpty( n ) )
                {
                    await emailTrackingService.SaveLinkAsync( n, t, RemoteIpAddress );
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error tracking l: {l} n: {n} t: {t}");
            }

            // The caller is redirected only when the link is non-empty and the tracking service
            // accepts it. Otherwise the response is a 200 with a plain message rather than an
            // error status.
            if ( !string.IsNullOrEmpty( l ) && emailTrackingService.CheckRedirectUri( l ) )
            {
                return Redirect(l);
            }
            else
            {
                return Ok("Invalid URL");
            }
        }
    }
}
