/*
 * Exposes document-group endpoints under api/document-groups, each delegating to DocumentService.
 * Authenticated calls create a group, read it and request a centralized signing link, passing the
 * current User. Anonymous calls, rate-limited per IP, read centralized signing info from a ticket
 * and obtain such a ticket.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api.DocumentGroups;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/document-groups")]
    public class DocumentGroupsController : BusinessController
    {
        private readonly DocumentService documentService;

        public DocumentGroupsController(BusinessService businessService, DocumentService documentService) : base(businessService)
        {
            this.documentService = documentService;
        }

        [DocumentedApi]
        [HttpPost]
        public async Task<CreateDocumentGroupResponse> Create(CreateDocumentGroupRequest request)
        {
            return await documentService.CreateGroupAsync(request, User);
        }

        [DocumentedApi]
        [HttpGet("{id}")]
        public async Task<DocumentGroupModel> Get(Guid id)
        {
            return await documentService.GetGroupModelAsync(id, User);
        }

        [DocumentedApi]
        [HttpPost("{id}/centralized-link")]
        public async Task<CentralizedLinkResponse> GetCentralizedLink(Guid id, DocumentGroupCentralizedLinkRequest request)
        {
            return await documentService.GetGroupCentralizedLinkAsync(id, request, User);
        }

        /// <summary>
        /// Anonymous, so the ticket query value is the only input identifying the group, and the
        /// FixedRequestsWindowPerIP policy limits how often one IP address can call it.
        /// </summary>
        [DocumentedApi]
        [AllowAnonymous]
        [HttpGet("public/centralized")]
        [EnableRateLimiting("FixedRequestsWindowPerIP")]
        public async Task<DocumentGroupCentralizedSigningInfoModel> GetCentralizedInfo([FromQuery] string ticket)
        {
            return await documentService.GetGroupCentralizedInfoAsync(ticket);
        }

        /// <summary>
        /// Issues a ticket for the public centralized endpoints under the same per-IP rate limit.
        /// Unlike the authenticated group actions, it passes no User to the service.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("public/centralized/ticket")]
        [EnableRateLimiting("FixedRequestsWindowPerIP")]
        public async Task<DocumentGroupCentralizedTicketResponse> GetCentralizedTicket(DocumentGroupCentralizedTicketRequest request)
        {
            return await documentService.GetGroupLinkTicketAsync(request);
        }
    }
}
