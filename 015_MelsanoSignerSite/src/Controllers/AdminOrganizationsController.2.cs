/*
 * Provides admin endpoints for organizations, which are stored as subscription records. They cover
 * paged listing, creation, adding or updating and removing organization users, listing an
 * organization's documents, and deletion. Every action needs OrganizationList, and creation and
 * the user actions also carry RequireParentIntegrationDisabled. Reads go to SubscriptionRepository
 * and DocumentRepository, writes go to SubscriptionService or SubscriptionAccessService, and
 * ModelConverter turns returned entities into API models.
 */
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Signer.Api.Users;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/admin/organizations")]
public class AdminOrganizationsController : BusinessController
{
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly SubscriptionService subscriptionService;
    private readonly SubscriptionAccessService subscriptionAccessService;
    private readonly ModelConverter mc;
    private readonly DocumentRepository documentRepository;

    public AdminOrganizationsController(
        BusinessService businessService,
        SubscriptionRepository subscriptionRepository,
        SubscriptionService subscriptionService,
        SubscriptionAccessService subscriptionAccessService,
        ModelConverter mc,
        DocumentRepository documentRepository
    ) : base(businessService)
    {
        this.subscriptionRepository = subscriptionRepository;
        this.subscriptionService = subscriptionService;
        this.subscriptionAccessService = subscriptionAccessService;
        this.mc = mc;
        this.documentRepository = documentRepository;
    }

    [HttpGet]
    [RequirePermission(Permissions.OrganizationList)]
    public async Task<PaginatedSearchResponse<OrganizationInfoModel>> List([FromQuery] PaginatedSearchParams searchParams, [FromQuery] bool personal)
    {
        // The personal flag from the query string is passed to the repository together with the
        // paging parameters.
        var result = await subscriptionRepository.SelectPaginatedAsync(searchParams, personal);
        return result;
    }

    [HttpPost]
    [RequireParentIntegrationDisabled]
    [RequirePermission(Permissions.OrganizationList)]
    public async Task<OrganizationInfoModel> Post(OrganizationPostRequest request)
    {
        // The service builds the subscription from the request, and the controller only converts
        // the result for the response.
        var subscription = await subscriptionService.CreateAsync(request);
        return mc.ToOrganizationModel(subscription);
    }

    [HttpPost("{id}/users")]
    [RequireParentIntegrationDisabled]
    [RequirePermission(Permissions.OrganizationList)]
    public async Task<OrganizationUserModel> AdminPostUser(Guid id, [FromBody] OrganizationUserPostRequest request)
    {
        // The subscription is loaded first because the access service takes the record rather than
        // the route id.
        var subscription = await subscriptionRepository.SelectByIdAsync(id);

        // The requested name is kept to compare with the saved user's name. For a request name "A"
        // and a returned user named "B", the converter's third argument is true.
        string userName = request.Name;
        var user = await subscriptionAccessService.CreateOrUpdateUserAsync(subscription, request);
        // The route id, not the loaded subscription, is what the converter receives as the
        // organization id.
        return mc.ToOrganizationUser(user, id, userName != user.Name);
    }

    [HttpDelete("{id}/users/{userId}")]
    [RequireParentIntegrationDisabled]
    [RequirePermission(Permissions.OrganizationList)]
    public async Task DeleteUser(Guid id, Guid userId)
    {
        await subscriptionAccessService.DeleteAsync(id, userId, true);
    }

    [HttpGet("{id}/documents")]
    [RequirePermission(Permissions.OrganizationList)]
    public async Task<PaginatedSearchResponse<OrganizationDocumentListModel>> ListDocuments(Guid id, [FromQuery] OrganizationDocumentListParameters searchParams)
    {
        // Documents are paged by the organization id from the route, using parameters from the
        // query string.
        var result = await documentRepository.SelectPaginatedByOrganizationAsync(id, searchParams);
        return result;
    }

    /// <summary>
    /// Deletion uses POST with the organization id in the body, rather than a DELETE route.
    /// </summary>
    [HttpPost("delete")]
    [RequirePermission(Permissions.OrganizationList)]
    public async Task DeleteOrganizationAsync(OrganizationDeleteRequest request)
    {
        var subscription = await subscriptionRepository.SelectSubscriptionByIdWithInvoicesOrNotAsync(request.OrganizationId, false);
        // The current User is passed to the service along with the full request.
        await subscriptionService.DeleteAsync(subscription!, request, User);
    }
}
