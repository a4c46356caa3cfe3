/*
 * Admin HTTP API for organizations (subscriptions). It lists them with paging, creates them, adds
 * or updates and removes their users, lists their documents and ongoing document restorations, and
 * deletes an organization. Each action requires ManageOrganizations. Post, AdminPostUser and
 * DeleteUser also carry RequireParentIntegrationDisabled. Reads go through the repositories, and
 * changes go through the subscription and access services.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Authorization;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/admin/organizations")]
    public class AdminOrganizationsController : BusinessController
    {
        /// <summary>
        /// Reads organizations for the listing and loads the entities that the user and delete
        /// actions need.
        /// </summary>
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly SubscriptionService subscriptionService;
        private readonly SubscriptionAccessService subscriptionAccessService;
        private readonly ModelConverter mc;
        private readonly DocumentRepository documentRepository;
        private readonly DocumentBatchService documentBatchService;

        public AdminOrganizationsController(BusinessService businessService,
            SubscriptionRepository subscriptionRepository,
            SubscriptionService subscriptionService,
            SubscriptionAccessService subscriptionAccessService,
            ModelConverter mc,
            DocumentRepository documentRepository,
            DocumentBatchService documentBatchService) : base(businessService)
        {
            this.subscriptionRepository = subscriptionRepository;
            this.subscriptionService = subscriptionService;
            this.subscriptionAccessService = subscriptionAccessService;
            this.mc = mc;
            this.documentRepository = documentRepository;
            this.documentBatchService = documentBatchService;
        }

        /// <summary>
        /// The personal query flag is forwarded with the search parameters, so one endpoint serves
        /// both kinds of listing.
        /// </summary>
        [HttpGet]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task<PaginatedSearchResponse<OrganizationInfoModel>> List(
            [FromQuery] PaginatedSearchParams searchParams, [FromQuery] bool personal)
        {
            var model = await this.subscriptionRepository.SelectPaginatedAsync(searchParams, personal);

            return model;
        }

        [HttpPost]
        [RequireParentIntegrationDisabled]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task<OrganizationInfoModel> Post(OrganizationPostRequest request)
        {
            // The second argument is passed as null on this admin path.
            var organization = await this.subscriptionService.CreateAsync(request, null);

            return this.mc.ToOrganizationModel(organization);
        }

        [HttpPost("{id}/users")]
        [RequireParentIntegrationDisabled]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task<OrganizationUserModel> AdminPostUser(System.Guid id,
            [FromBody] OrganizationUserPostRequest request)
        {
            // The organization is loaded by the route id first, and its entity is handed to the
            // access service, which creates or updates the user.
            var organization = await this.subscriptionRepository.SelectByIdAsync(id, false);
            var user = await this.subscriptionAccessService.CreateOrUpdateUserAsync(organization, request, true);

            // The last argument tells the converter whether the name in the request differs from
            // the name on the returned user.
            return this.mc.ToOrganizationUser(user, id, request.Name != user.Name);
        }

        [HttpDelete("{id}/users/{userId}")]
        [RequireParentIntegrationDisabled]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task DeleteUser(System.Guid id, System.Guid userId)
        {
            // Both the organization id and the user id come from the route; the service receives
            // the same true flag as in AdminPostUser.
            await this.subscriptionAccessService.DeleteAsync(id, userId, true);
        }

        [HttpGet("{id}/documents")]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task<PaginatedSearchResponse<OrganizationDocumentListModel>> ListDocuments(System.Guid id,
            [FromQuery] OrganizationDocumentListParameters searchParams)
        {
            // The route id limits the query to that organization's documents.
            var model = await this.documentRepository.SelectPaginatedByOrganizationAsync(id, searchParams);

            return model;
        }

        [HttpPost("{id}/documents/ongoing-restorations")]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task<List<BatchDocumentsModel>> ListOngoingRestorations(System.Guid id,
            BatchOnGoingDocumentsRequest request)
        {
            // POST is used so that the document ids can travel in the body; the scope is built
            // from the route id.
            var retval = await this.documentBatchService.GetOngoingRestorationsAsync(Classes.SubscriptionScope.Of(id), request.DocumentIds);

            return retval;
        }

        [HttpPost("delete")]
        [RequirePermission(Permissions.ManageOrganizations)]
        public async Task DeleteOrganizationAsync(OrganizationDeleteRequest request)
        {
            // The organization id comes from the request body, not the route. The request and the
            // current User are then both passed to the service.
            var organization = await this.subscriptionRepository.SelectSubscriptionByIdWithInvoicesOrNotAsync(request.OrganizationId, false);

            await this.subscriptionService.DeleteAsync(organization, request, this.User, true);
        }
    }
}
