/*
 * Exposes the customer accounts of the caller's certification authority over REST. List, create
 * and name lookup are scoped by the authority that RequestContext resolves from the request. Get,
 * update, delete and actions load the account by id and check a customer-account permission
 * against it through IAuthorizationService. Only then do they call CustomerAccountService or the
 * scoped model converter. Writes pass the request's user agent to the service, except delete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.CustomerAccounts;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/customer-accounts")]
public class CustomerAccountsController : BusinessController
{
    private readonly CustomerAccountRepository customerAccountRepository;
    private readonly RequestContext requestContext;
    private readonly CustomerAccountService customerAccountService;
    private readonly IAuthorizationService authorizationService;
    private readonly ModelConverter mc;
    private readonly ScopedModelConverter scopedModelConverter;

    public CustomerAccountsController(
        BusinessService businessService,
        CustomerAccountRepository customerAccountRepository,
        RequestContext requestContext,
        CustomerAccountService customerAccountService,
        IAuthorizationService authorizationService,
        ModelConverter mc,
        ScopedModelConverter scopedModelConverter) : base(businessService)
    {
        this.customerAccountRepository = customerAccountRepository;
        this.requestContext = requestContext;
        this.customerAccountService = customerAccountService;
        this.authorizationService = authorizationService;
        this.mc = mc;
        this.scopedModelConverter = scopedModelConverter;
    }

    [HttpGet]
    public async Task<PaginatedSearchResponse<CustomerAccountSummary>> List([FromQuery] CustomerAccountSearchParams searchParams)
    {
        // The ! only silences the nullable warning; the resolved authority is passed on unchecked
        // and limits the search to its accounts.
        var ca = (await this.requestContext.GetCertificationAuthorityFromRequestAsync())!;
        return await this.customerAccountRepository.SelectPaginatedAsync(ca, searchParams);
    }

    [HttpGet("{id}")]
    public async Task<CustomerAccountModel> Get(Guid id)
    {
        // The account is loaded before authorization because the permission is checked against
        // this account, not just against the user.
        var customerAccount = await this.customerAccountRepository.SelectRequiredByIdAsync(id);

        // Viewing needs the view-details permission, while each write below needs administer.
        await this.authorizationService.RequirePermissionAsync(User, customerAccount, Permissions.CUSTOMER_ACCOUNT_VIEW_DETAILS);
        return await scopedModelConverter.ToModelAsync(customerAccount);
    }

    [HttpPut("{id}")]
    public async Task Update(Guid id, CustomerAccountBaseRequest request)
    {
        var customerAccount = await this.customerAccountRepository.SelectRequiredByIdAsync(id);

        await this.authorizationService.RequirePermissionAsync(User, customerAccount, Permissions.CUSTOMER_ACCOUNT_ADMINISTER);
        await this.customerAccountService.UpdateAsync(customerAccount, request, requestContext.GetUserAgent());
    }

    [HttpDelete("{id}")]
    public async Task Delete(Guid id)
    {
        var customerAccount = await this.customerAccountRepository.SelectRequiredByIdAsync(id);

        await this.authorizationService.RequirePermissionAsync(User, customerAccount, Permissions.CUSTOMER_ACCOUNT_ADMINISTER);
        // Delete passes no user agent, unlike update and action.
        await this.customerAccountService.DeleteAsync(customerAccount);
    }

    [HttpPost("{id}/action")]
    public async Task CreateAction(Guid id, CustomerAccountActionRequest request)
    {
        var customerAccount = await this.customerAccountRepository.SelectRequiredByIdAsync(id);

        await this.authorizationService.RequirePermissionAsync(User, customerAccount, Permissions.CUSTOMER_ACCOUNT_ADMINISTER);
        await this.customerAccountService.CreateActionAsync(customerAccount, request, requestContext.GetUserAgent());
    }

    [HttpPost]
    [RequirePermission(Permissions.CUSTOMER_ACCOUNT_ADMINISTER)]
    public async Task<CustomerAccountCreateResponse> Create(CustomerAccountBaseRequest request)
    {
        var ca = (await this.requestContext.GetCertificationAuthorityFromRequestAsync())!;
        // There is no account to check against yet, so the permission sits on the attribute and
        // the new account is tied to the request's authority.
        return await this.customerAccountService.CreateAsync(ca, request, requestContext.GetUserAgent());
    }

    [HttpGet("lookup")]
    public async Task<CustomerAccountSummary?> Lookup([FromQuery] string name)
    {
        var ca = (await this.requestContext.GetCertificationAuthorityFromRequestAsync())!;
        // The lookup is scoped to the request's authority; unlike Get, it makes no
        // RequirePermissionAsync call.
        var customerAccount = await this.customerAccountService.GetByNameIfExistsAsync(ca, name);
        // An unknown name returns null, which ASP.NET Core sends as 204 No Content by default
        // rather than 404.
        return customerAccount == null ? null : this.mc.ToSummary(customerAccount);
    }
}
