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
            var response = await documentService.CreateGroupAsync(request, User);
            return response;
        }

        [DocumentedApi]
        [HttpGet("{id}")]
        public async Task<DocumentGroupModel> Get(Guid id)
        {
            var response = await documentService.GetGroupModelAsync(id, User);
            return response;
        }

        [DocumentedApi]
        [HttpPost("{id}/centralized-link")]
        public async Task<CentralizedLinkResponse> GetCentralizedLink(Guid id, DocumentGroupCentralizedLinkRequest request)
        {
            var response = await documentService.GetGroupCentralizedLinkAsync(id, request, User);
            return response;
        }

        [DocumentedApi]
        [AllowAnonymous]
        [HttpGet("public/centralized")]
        [EnableRateLimiting("FixedRequestsWindowPerIP")]
        public async Task<DocumentGroupCentralizedSigningInfoModel> GetCentralizedInfo([FromQuery] string ticket)
        {
            var response = await documentService.GetGroupCentralizedInfoAsync(ticket);
            return response;
        }

        [AllowAnonymous]
        [HttpPost("public/centralized/ticket")]
        [EnableRateLimiting("FixedRequestsWindowPerIP")]
        public async Task<DocumentGroupCentralizedTicketResponse> GetCentralizedTicket(DocumentGroupCentralizedTicketRequest request)
        {
            var response = await documentService.GetGroupLinkTicketAsync(request);
            return response;
        }
    }
}
