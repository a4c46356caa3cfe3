using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Contact endpoints for one organization. Every action resolves the organization first, checks the
/// caller's permission on it, and passes only its Id to the service, so contacts are read or
/// written within the organization that was checked. Without organizationId, the caller's personal
/// organization is used.
/// </summary>
[ApiController]
[Tags("Contacts")]
[Route("api/organization/contacts")]
public class OrganizationContactsController : BusinessController
{
    private SubscriptionContactService subscriptionContactService;
    private SubscriptionService subscriptionService;
    private IAuthorizationService authService;

    public OrganizationContactsController(BusinessService businessService,
                                     SubscriptionContactService subscriptionContactService,
                                     SubscriptionService subscriptionService,
                                     IAuthorizationService authService)
        : base(businessService)
    {
        this.subscriptionContactService = subscriptionContactService;
        this.subscriptionService = subscriptionService;
        this.authService = authService;
    }

    /// <summary>
    /// Retrieves the contacts belonging to the user's personal organization or a specified organization.
    /// </summary>
    /// <param name="organizationId">The identification of the organization. If not provided, the personal organization of the authenticated user will be used.</param>
    /// <param name="searchParams">Parameters for searching, paginating, ordering, setting the status (active: null / deleted: true), and filtering by group.</param>
    /// <returns>A pagination of the user's organization's contacts.</returns>
    /// <response code="200">The user's organization's paginated contacts list is returned.</response>
    /// <response code="400">If pagination parameters are invalid.</response>
    /// <response code="403">If the user doesn't have permission to view contacts.</response>
    /// <response code="404">If an organization with the provided identification was not found for the user.</response>
    [DocumentedApi]
    [HttpGet]
    [HttpGet("personal")]
    public async Task<PaginatedSearchResponse<ContactModel>> ListAsync([FromQuery] PaginatedSearchParams searchParams, Guid? organizationId)
    {
        // A null organizationId falls back to the caller's personal organization. Both routes,
        // with and without "personal", reach this action, and organizationId binds from the query
        // on either.
        Subscription subscription = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // Listing needs AdminView, the same level as reading one contact or searching
        // participants.
        await this.authService.RequirePermissionAsync(this.User, subscription, Permissions.AdminView);
        // subscription.Id, not the request's organizationId, scopes the query, so a null
        // organizationId still lists a definite organization.
        return await this.subscriptionContactService.SelectPaginatedContactsAsync(subscription.Id, searchParams);
    }

    /// <summary>
    /// Creates a new contact in the organization.
    /// </summary>
    /// <param name="request">The data necessary for creation.</param>
    /// <param name="organizationId">The identification of the organization. If not provided, the personal organization of the authenticated user will be used.</param>
    /// <returns>Details of the created contact.</returns>
    /// <response code="201">Contact created successfully. Returns the details of the created contact.</response>
    /// <response code="400">If the body is empty or if any required field is missing or incorrect.</response>
    /// <response code="403">If the user doesn't have permission to manage groups.</response>
    [DocumentedApi]
    [HttpPost]
    [HttpPost("personal")]
    public async Task<ContactModel> CreateAsync(CreateContactRequest request, Guid? organizationId)
    {
        Subscription organization = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // AdminAdd is required here and for batch creation.
        await this.authService.RequirePermissionAsync(User, organization, Permissions.AdminAdd);
        return await this.subscriptionContactService.CreateContactAsync(organization.Id, request);
    }

    /// <summary>
    /// Retrieves the details of a contact associated with the organization.
    /// </summary>
    /// <param name="contactId">The identification of the contact.</param>
    /// <param name="organizationId">The identification of the organization. If not provided, the personal organization of the authenticated user will be used.</param>
    /// <returns>The details of the contact.</returns>
    /// <response code="200">The contact's details are returned.</response>
    /// <response code="403">If the user doesn't have permission to view contacts.</response>
    /// <response code="404">If the organization or contact didn't exist.</response>
    [DocumentedApi]
    [HttpGet("{contactId:guid}")]
    public async Task<ContactModel> GetAsync(Guid contactId, Guid? organizationId)
    {
        // The :guid constraint on contactId keeps paths such as "personal" from matching this
        // route.
        Subscription organization = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await this.authService.RequirePermissionAsync(this.User, organization, Permissions.AdminView);
        // Both ids are passed, so the contact is looked up inside the organization that was
        // checked.
        return await this.subscriptionContactService.GetContactAsync(organization.Id, contactId);
    }

    /// <summary>
    /// Updates the information of a specific contact in the organization.
    /// </summary>
    /// <param name="contactId">The identification of the contact.</param>
    /// <param name="organizationId">The identification of the organization. If not provided, the personal organization of the authenticated user will be used.</param>
    /// <param name="request">The data to update the contact. Attention!! As usual, this is a full update and all fields contained in the body are expected to have new values for each column.</param>
    /// <returns>Details of the updated contact.</returns>
    /// <response code="200">Contact updated. Returns the details of the updated contact.</response>
    /// <response code="400">If the body is empty or if any required field is missing or incorrect.</response>
    [DocumentedApi]
    [HttpPut("{contactId:guid}")]
    public async Task<ContactModel> UpdateAsync(Guid contactId, Guid? organizationId, UpdateContactRequest request)
    {
        Subscription organization = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // Update needs AdminEdit, which is a separate level from those for adding and deleting.
        await this.authService.RequirePermissionAsync(User, organization, Permissions.AdminEdit);
        return await this.subscriptionContactService.UpdateContactAsync(organization.Id, contactId, request);
    }

    /// <summary>
    /// Marks a contact as deleted in the organization.
    /// </summary>
    /// <param name="organizationId">The organization reference to identify the organization where the contact is located so it can be deleted. If not provided, the personal organization of the authenticated user will be used for soft deletion.</param>
    /// <param name="contactId">The contact's identification to be deleted.</param>
    /// <response code="204">No content.</response>
    /// <response code="403">If the user doesn't have permission to manage contacts.</response>
    /// <response code="404">If the contact or organization is not found for the user.</response>
    [DocumentedApi]
    [HttpDelete("{contactId:guid}")]
    public async Task DeleteAsync(Guid contactId, Guid? organizationId)
    {
        Subscription organization = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // Single and batch deletion both need AdminDelete.
        await this.authService.RequirePermissionAsync(User, organization, Permissions.AdminDelete);
        await this.subscriptionContactService.DeleteContactAsync(organization.Id, contactId);
    }

    /// <summary>
    /// Creates a batch of contacts in the organization.
    /// </summary>
    /// <param name="organizationId">The identification of the organization. If not provided, the personal organization of the authenticated user will be used.</param>
    /// <param name="request">The list of contacts to create.</param>
    /// <returns>Details of the created contacts.</returns>
    /// <response code="200">Batch of contacts created successfully. Returns the details of the created contacts.</response>
    /// <response code="400">If the body is empty or if any required field is missing or incorrect.</response>
    /// <response code="403">If the user doesn't have permission to manage groups.</response>
    [DocumentedApi]
    [HttpPost("batch/create")]
    public async Task<List<ContactModel>> CreateBatchAsync(BatchCreateContactsRequest request, Guid? organizationId)
    {
        // The organization is resolved once for the whole batch, so every contact in the request
        // lands in the same organization.
        Subscription organization = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await this.authService.RequirePermissionAsync(User, organization, Permissions.AdminAdd);
        return await this.subscriptionContactService.CreateBatchAsync(organization.Id, request);
    }

    /// <summary>
    /// Removes contacts from the organization and any associated groups in batches of maximum 100 contacts per request.
    /// </summary>
    /// <param name="organizationId">The identification of the organization in which the contacts will be deleted. If not provided, the personal organization of the authenticated user will be used.</param>
    /// <param name="contactIds">Array with the identifications of the contacts to be removed.</param>
    /// <response code="204">No content.</response> 
    /// <response code="403">If the user doesn't have permission to manage contacts.</response>
    /// <response code="404">If the contact or organization is not found for the user.</response>
    [DocumentedApi]
    [HttpPost("batch/delete")]
    public async Task DeleteBatchAsync(List<Guid> contactIds, Guid? organizationId)
    {
        // Batch delete is a POST with the id list in the body. One organization and one permission
        // check cover every id in the list.
        Subscription organization = await this.subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await this.authService.RequirePermissionAsync(User, organization, Permissions.AdminDelete);
        await this.subscriptionContactService.DeleteBatchAsync(organization.Id, contactIds);
    }


    /// <summary>
    /// Performs an advanced search for contacts and groups to be used as participants in a request or to add new participants in a request."
    /// </summary>
    /// <param name="searchParams">Includes the identification of the request, filters and options for pagination, ordering and searching.</param>
    /// <response code="200">List of contacts and groups that match the search criteria.</response>
    /// <response code="404">If the document or organization is not found for the user.</response>
    [HttpGet("participant-search")]
    [HttpGet("participant-search/personal")]
    public async Task<PaginatedSearchResponse<ParticipantSearchItem>> SearchParticipantsAsync([FromQuery] AdvancedSearchParameters searchParams)
    {
        // Here the organization comes from searchParams.OrganizationId rather than a separate
        // parameter. Null still means the caller's personal organization, and both search routes
        // reach this action.
        Subscription subscription = await this.subscriptionService.GetOrInferOrganizationAsync(searchParams.OrganizationId);
        // Participant search uses AdminView, the level for listing contacts.
        await this.authService.RequirePermissionAsync(this.User, subscription, Permissions.AdminView);
        return await this.subscriptionContactService.SearchParticipantsAsync(subscription.Id, searchParams);
    }

}
