/*
 * Read-only invoice endpoints. The list call is authorized by its attribute and filtered to the
 * request's subscription. The detail call loads the invoice by ID first, then checks the view
 * permission against that invoice before converting it to the API model.
 */
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Invoices;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Invoicing;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Controller for accessing invoices
/// </summary>
[ApiController]
[Route("api/invoices")]
public class InvoicesController : ControllerBase
{
    InvoicesRepository invoicesRepository;
    InvoiceService invoiceService;
    ModelConverter mc;
    RequestContext requestContext;
    IAuthorizationService authService;

    /// <summary>
    /// Create the controller
    /// </summary>
    public InvoicesController(InvoicesRepository invoicesRepository, InvoiceService invoiceService, ModelConverter mc, RequestContext requestContext, IAuthorizationService authService)
    {
        this.invoicesRepository = invoicesRepository;
        this.invoiceService = invoiceService;
        this.mc = mc;
        this.requestContext = requestContext;
        this.authService = authService;
    }

    /// <summary>
    /// Return a paginated search of the invoices of a subscription
    /// </summary>
    [HttpGet]
    [RequirePermission(Api.Permissions.SubscriptionInvoices_View, crossAccount: false)]
    public async Task<PaginatedSearchResponse<InvoiceSummary>> ListPaginated([FromQuery] PaginatedSearchParams searchParams)
    {
        // Passing the request's subscription database ID keeps the page limited to that
        // subscription's invoices; paging and search terms come straight from the query string.
        return await invoicesRepository.SelectPaginatedAsync(searchParams, requestContext.RequestSubscriptionDbId);
    }

    /// <summary>
    /// Return the details of an invoice
    /// </summary>
    /// <param name="id">ID of the invoice</param>
    [HttpGet("{id}")]
    public async Task<InvoiceModel> GetDetailAsync(Guid id)
    {
        var invoice = await invoiceService.GetRequiredByIdAsync(id);

        // The result is not inspected, so a denial must surface from this call itself; the model
        // conversion below runs only after it returns.
        await authService.RequirePermissionAsync(User, invoice, Api.Permissions.SubscriptionInvoices_View);

        return mc.ToModel(invoice);
    }
}
