/*
 * Serves create, read, update and delete endpoints for security contexts. Listing and summaries
 * are open to anonymous callers and are read straight from SecurityContextRepository. Reading the
 * full model, creating, updating and deleting require SecurityContextAccess and go through
 * SecurityContextService. The controller holds no state beyond its two injected dependencies.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/security-contexts")]
    public class SecurityContextsController : BusinessController
    {
        private readonly SecurityContextService securityContextService;
        private readonly Business.Repositories.SecurityContextRepository securityContextRepository;
       
        public SecurityContextsController(BusinessService businessService,
                                          SecurityContextService securityContextService,
                                          SecurityContextRepository securityContextRepository) : base(businessService)
        {
            this.securityContextService = securityContextService;
            this.securityContextRepository = securityContextRepository;
        }
        
        /// <summary>
        /// Anonymous listing; paging and search come from the query string, and the repository's
        /// paginated response is returned unchanged.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public async Task<PaginatedSearchResponse<SecurityContextSummary>> List([FromQuery]PaginatedSearchParams searchParams)
        {
            var response = await securityContextRepository.ListAsync(searchParams);

            return response;
        }

        [HttpGet("{id}/summary")]
        [AllowAnonymous]
        public async Task<SecurityContextSummary> GetSummary(Guid id)
        {
            // Anonymous summary lookup by id; the second argument is passed as false.
            var responseItem = await securityContextRepository.SelectSummaryByIdAsync(id, false);
            
            return responseItem;
        }

        [HttpGet("{id}")]
        [RequirePermission(Permissions.SecurityContextAccess, true)]
        public async Task<SecurityContextModel> Get(Guid id)
        {
            // The full model comes from the service rather than the repository and requires
            // SecurityContextAccess.
            var responseItem = await securityContextService.GetAsync(id);
            
            return responseItem;
        }

        [HttpPost]
        [RequirePermission(Permissions.SecurityContextAccess, true)]
        public async Task Create(SecurityContextData securityContext)
        {
            // Create returns no body, so the caller does not get the new context's id back.
            await securityContextService.CreateAsync(securityContext);
        }

        [HttpPut("{id}")]
        [RequirePermission(Permissions.SecurityContextAccess, true)]
        public async Task Update(Guid id, SecurityContextData request)
        {
            // The route id picks which context to change, and the body carries its new data.
            await securityContextService.UpdateAsync(id, request);
        }

        [HttpDelete("{id}")]
        [RequirePermission(Permissions.SecurityContextAccess, true)]
        public async Task Delete(Guid id)
        {
            await securityContextService.DeleteAsync(id);
        }
    }
}
