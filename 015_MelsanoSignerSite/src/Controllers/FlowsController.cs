/*
 * Exposes document flows over HTTP so they can be created, read, listed, updated and deleted.
 * Create and List check a flow permission for the request's organization and get back a
 * subscription id, which they pass to the service or repository. Get, Update and Delete first load
 * the flow by id. They then check the matching permission against that flow before calling the
 * service.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/document-flows")]
public class FlowsController : BusinessController
{
	private readonly IAuthorizationService authService;
	private readonly ExceptionBuilder exception;
	private readonly DocumentFlowRepository documentFlowRepository;
	private readonly DocumentFlowService documentFlowService;
	private readonly JsonService jsonService;
	private readonly ModelConverter mc;

	public FlowsController(BusinessService businessService, DocumentFlowService documentFlowService, DocumentFlowRepository documentFlowRepository, ModelConverter mc, IAuthorizationService authService, ExceptionBuilder exception, JsonService jsonService) : base(businessService)
	{
		this.documentFlowService = documentFlowService;
		this.documentFlowRepository = documentFlowRepository;
		this.mc = mc;
		this.authService = authService;
		this.exception = exception;
		this.jsonService = jsonService;
	}

	[HttpPost]
	[DocumentedApi]
	public async Task<DocumentFlowModel> Create(DocumentFlowCreateRequest request)
	{
		// The current agent is read here, and its id is passed to the service along with the
		// subscription.
		var agent = BusinessService.CurrentAgent;
		// The new flow is scoped by the subscription id returned from this check, not by the
		// organization id in the request.
		var subscriptionId = await ValidatePermissionForSubscriptionAsync(request.OrganizationId, Permissions.Document_Flow_Create);
		var flow = await documentFlowService.CreateAsync(request, subscriptionId, agent.Id);
		// Create returns the flat model from the converter, whereas Get builds a details model
		// through the service.
		return mc.ToModel(flow);
	}

	[HttpGet("{id}")]
	[DocumentedApi]
	public async Task<DocumentFlowDetailsModel> Get(Guid id)
	{
		var flow = await documentFlowRepository.GetRequiredAsync(id);
		// The permission is checked against the loaded flow itself, so the lookup must come before
		// it.
		await authService.RequirePermissionAsync(User, flow, Permissions.Document_Flow_View);
		return await documentFlowService.GetDetailsAsync(flow);
	}

	[HttpGet]
	[DocumentedApi]
	public async Task<PaginatedSearchResponse<DocumentFlowModel>> List([FromQuery] PaginatedSearchParams searchParams, Guid? organizationId)
	{
		// organizationId is optional in the query, and the returned subscription id limits what
		// the listing covers.
		var subscriptionId = await ValidatePermissionForSubscriptionAsync(organizationId, Permissions.Document_Flow_View);
		return await documentFlowRepository.ListBySubscriptionAsync(searchParams, subscriptionId);
	}

	[HttpPut("{id}")]
	[DocumentedApi]
	public async Task Update(Guid id, DocumentFlowData data)
	{
		var flow = await documentFlowRepository.GetRequiredAsync(id);
		// Follows the same load-then-authorize order as Get, with the update permission.
		await authService.RequirePermissionAsync(User, flow, Permissions.Document_Flow_Update);
		await documentFlowService.UpdateAsync(flow, data);
	}

	[HttpDelete("{id}")]
	[DocumentedApi]
	public async Task Delete(Guid id)
	{
		var flow = await documentFlowRepository.GetRequiredAsync(id);
		// The flow goes to the service for deletion only once the delete permission check on it
		// has passed.
		await authService.RequirePermissionAsync(User, flow, Permissions.Document_Flow_Delete);
		await documentFlowService.DeleteAsync(flow);
	}
}
