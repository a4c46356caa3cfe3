/*
 * Lists audit events filtered by document name, page by page, for the subscription that the
 * request targets, after an audit-log permission check.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Business.Repositories;
using System.Security.Claims;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/events")]
    public class EventsController : BusinessController
    {
        private readonly EventRepository eventRepository;
        private readonly IAuthorizationService authService;

        public EventsController(EventRepository eventRepository,
            BusinessService businessService, IAuthorizationService authService)
            : base(businessService)
        {
            this.eventRepository = eventRepository;
            this.authService = authService;
        }

        [HttpGet("documents")]
        public async Task<PaginatedSearchResponse<EventModel<EventTypes, EntityTypes>>> GetByDocsName([FromQuery] PaginatedSearchParams parameters)
        {
            var subscription = RequestSubscription;
            // When the request names no subscription, the AuditLogRead permission is checked at
            // Root scope and the repository receives a null subscription id instead of a scoped
            // one. For example, a request without a subscription needs root-level audit access.
            await authService.RequirePermissionAsync(User, subscription ?? SubscriptionSpecifier.Root, Api.Permissions.AuditLogRead);
            return await eventRepository.SelectByDocumentNameAsync(parameters, subscription?.DbSubscriptionId);
        }
    }
}
