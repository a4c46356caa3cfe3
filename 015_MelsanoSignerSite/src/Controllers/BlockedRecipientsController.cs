/*
 * Lists blocked recipients page by page and deletes one by integer id, each call going to the
 * blocked recipient service. Both actions carry the same RequirePermission attribute for
 * ManageFlow, so the same permission gates reading and deleting.
 */
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.BlockedRecipients;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/blocked-recipients")]
    public class BlockedRecipientsController : BusinessController
    {
        private readonly BlockedRecipientService blockedRecipientService;

        public BlockedRecipientsController(BusinessService businessService, BlockedRecipientService blockedRecipientService) : base(businessService)
        {
            this.blockedRecipientService = blockedRecipientService;
        }

        /// <summary>
        /// Search parameters bind from the query string. The paginated response from the service is
        /// returned as is.
        /// </summary>
        [HttpGet]
        [RequirePermission(Permissions.ManageFlow, true)]
        public async Task<PaginatedSearchResponse<BlockedRecipientModel>> List([FromQuery] PaginatedSearchParams searchParams)
        {
            return await blockedRecipientService.ListPaginatedAsync(searchParams);
        }

        [HttpDelete("{id}")]
        [RequirePermission(Permissions.ManageFlow, true)]
        public async Task Delete(int id)
        {
            await blockedRecipientService.DeleteAsync(id);
        }
    }
}
