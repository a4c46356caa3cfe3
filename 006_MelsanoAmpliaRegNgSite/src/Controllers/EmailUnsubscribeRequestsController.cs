/*
 * Handles email unsubscription. Two anonymous endpoints take a token, validate it into a session,
 * and use that session for the info lookup or the unsubscribe call. A third endpoint is authorized
 * by access ticket and takes the notification type and address straight from the route.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[Route("api/email-unsubscribe-requests")]
[ApiController]
public class EmailUnsubscribeRequestsController : ControllerBase
{
    private readonly EmailUnsubscribeService emailUnsubscribeService;
    private readonly ApiSessionProvider apiSessionProvider;

    public EmailUnsubscribeRequestsController(
        EmailUnsubscribeService emailUnsubscribeService,
        ApiSessionProvider apiSessionProvider
    )
    {
        this.emailUnsubscribeService = emailUnsubscribeService;
        this.apiSessionProvider = apiSessionProvider;
    }

    [AllowAnonymous]
    [HttpGet("info")]
    public EmailUnsubscribeInfoModel GetInfo([FromQuery] string token)
    {
        // The token is validated again on every call, because nothing is kept between the info
        // request and the unsubscribe request.
        var apiSession = apiSessionProvider.ValidateAndGetEmailUnsubscribeSession(token);

        return emailUnsubscribeService.GetInfo(apiSession);
    }

    [AllowAnonymous]
    [HttpPost]
    public async Task Unsubscribe([FromQuery] string token)
    {
        var apiSession = apiSessionProvider.ValidateAndGetEmailUnsubscribeSession(token);

        // The address and notification type come from the validated session rather than the query,
        // so the token alone decides what is unsubscribed.
        await emailUnsubscribeService.UnsubscribeAsync(apiSession.EmailAddress, apiSession.NotificationType);
    }
    
    [AuthorizeByAccessTicket]
    [HttpPost("{notificationType}/{emailAddress}")]
    public async Task Unsubscribe(NotificationTypes notificationType, string emailAddress)
    {
        // There is no token here; the route values go to the service unchanged.
        await emailUnsubscribeService.UnsubscribeAsync(emailAddress, notificationType);
    }
}
