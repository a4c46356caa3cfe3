/*
 * Serves create, read, update, delete, batch and search endpoints for the contacts held by an
 * organization subscription. Every action follows the same three steps. It resolves the
 * subscription from an optional organization id through GetOrInferOrganizationAsync. It then
 * awaits a contacts permission check against that subscription. Finally it calls
 * SubscriptionContactService with subscription.Id, so each read or write is tied to the
 * subscription that passed the check. Routes with the personal suffix reach the same actions as
 * their plain forms and differ only in URL.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/organization/contacts")]
[Tags("Contacts")]
public class OrganizationContactsController : BusinessController
{
    /// <summary>
    /// These are set once in the constructor and read by every action; businessService goes to the
    /// base class instead.
    /// </summary>
    private readonly SubscriptionContactService subscriptionContactService;
    private readonly SubscriptionService subscriptionService;
    private readonly IAuthorizationService authService;

    public OrganizationContactsController(
        BusinessService businessService,
        SubscriptionContactService subscriptionContactService,
        SubscriptionService subscriptionService,
        IAuthorizationService authService) : base(businessService)
    {
        this.subscriptionContactService = subscriptionContactService;
        this.subscriptionService = subscriptionService;
        this.authService = authService;
    }

    /// <summary>
    /// Both the base route and /personal reach this action. organizationId comes from the query
    /// string, and a null value still lets GetOrInferOrganizationAsync resolve a subscription
    /// instead of being rejected here.
    /// </summary>
    [DocumentedApi]
    [HttpGet]
    [HttpGet("personal")]
    public async Task<PaginatedSearchResponse<ContactModel>> ListAsync(
        [FromQuery] PaginatedSearchParams searchParams,
        Guid? organizationId)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // The check and the query below both use the same subscription object, so the contacts
        // listed belong to the subscription whose CONTACTS_READ permission was checked.
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_READ);
        // Paging and filtering settings arrive in searchParams, which are bound from the query
        // string.
        PaginatedSearchResponse<ContactModel> result = await subscriptionContactService.SelectPaginatedContactsAsync(subscription.Id, searchParams);
        return result;
    }

    [DocumentedApi]
    [HttpPost]
    [HttpPost("personal")]
    public async Task<ContactModel> CreateAsync(
        CreateContactRequest request,
        Guid? organizationId)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_CREATE);
        ContactModel result = await subscriptionContactService.CreateContactAsync(subscription.Id, request);
        return result;
    }

    [DocumentedApi]
    [HttpGet("{contactId:guid}")]
    public async Task<ContactModel> GetAsync(Guid contactId, Guid? organizationId)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_READ);
        // The contact id is passed together with subscription.Id, which keeps the lookup tied to
        // the subscription that passed the READ check.
        ContactModel result = await subscriptionContactService.GetContactAsync(subscription.Id, contactId);
        return result;
    }

    [DocumentedApi]
    [HttpPut("{contactId:guid}")]
    public async Task<ContactModel> UpdateAsync(Guid contactId, Guid? organizationId, UpdateContactRequest request)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // Updating needs CONTACTS_UPDATE rather than READ. contactId comes from the route,
        // organizationId from the query, and the UpdateContactRequest from the body.
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_UPDATE);
        ContactModel result = await subscriptionContactService.UpdateContactAsync(subscription.Id, contactId, request);
        return result;
    }

    [DocumentedApi]
    [HttpDelete("{contactId:guid}")]
    public async Task DeleteAsync(Guid contactId, Guid? organizationId)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_DELETE);
        await subscriptionContactService.DeleteContactAsync(subscription.Id, contactId);
    }

    [DocumentedApi]
    [HttpPost("batch/create")]
    public async Task<List<ContactModel>> CreateBatchAsync(BatchCreateContactsRequest request, Guid? organizationId)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // One CONTACTS_CREATE check on the subscription covers the whole batch and is not repeated
        // per contact.
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_CREATE);
        List<ContactModel> created = await subscriptionContactService.CreateBatchAsync(subscription.Id, request);
        return created;
    }

    /// <summary>
    /// With ApiController, the List&lt;Guid&gt; parameter is bound from the request body, so
    /// callers post a JSON array of contact ids. organizationId still comes from the query string.
    /// </summary>
    [DocumentedApi]
    [HttpPost("batch/delete")]
    public async Task DeleteBatchAsync(List<Guid> contactIds, Guid? organizationId)
    {
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_DELETE);
        // A single CONTACTS_DELETE check covers every id in the list before the service deletes
        // them.
        await subscriptionContactService.DeleteBatchAsync(subscription.Id, contactIds);
    }

    [HttpGet("participant-search")]
    [HttpGet("participant-search/personal")]
    public async Task<PaginatedSearchResponse<ParticipantSearchItem>> SearchParticipantsAsync(
        [FromQuery] AdvancedSearchParameters searchParams)
    {
        // Here the organization is read from searchParams.OrganizationId rather than from a
        // separate parameter. Results are ParticipantSearchItem entries, not ContactModel.
        Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(searchParams.OrganizationId);
        await authService.RequirePermissionAsync(User, subscription, Permissions.CONTACTS_READ);
        PaginatedSearchResponse<ParticipantSearchItem> result = await subscriptionContactService.SearchParticipantsAsync(subscription.Id, searchParams);
        return result;
    }
}
