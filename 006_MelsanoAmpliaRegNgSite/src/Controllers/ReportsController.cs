/*
 * Exposes four report kinds over HTTP GET, each as a pair of endpoints. One returns the report
 * data for the query-string parameters. The matching "csv-location" endpoint passes the same
 * parameters to the service's export method and returns the string it produces. Both endpoints of
 * a pair use the same report permission and the same request-context check, so viewing and
 * exporting are gated alike. The controller only delegates, and ReportsService does all querying
 * and exporting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Api.Reports;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/reports")]
public class ReportsController : ControllerBase
{
    /// <summary>
    /// Request-scoped context used only for the precondition checks run before the car, orders and
    /// order-transactions reports.
    /// </summary>
    private readonly RequestContext requestContext;
    private readonly ReportsService reportsService;

    public ReportsController(RequestContext requestContext, ReportsService reportsService)
    {
        this.requestContext = requestContext;
        this.reportsService = reportsService;
    }

    /// <summary>
    /// No request-context check runs for the cumulative certificates pair, unlike the other report
    /// pairs; only the permission gates it.
    /// </summary>
    [HttpGet("certificates-by-type-cumulative")]
    [RequirePermission(Permissions.ObterRelatorioEmissao)]
    public async Task<CumulativeCertificatesByTypeReportModel> GetCumulativeCertificatesByType([FromQuery] CumulativeCertificatesByTypeReportParameters searchParams)
    {
        return await this.reportsService.GetCumulativeCertificatesByTypeAsync(searchParams);
    }

    [HttpGet("certificates-by-type-cumulative/csv-location")]
    [RequirePermission(Permissions.ObterRelatorioEmissao)]
    public async Task<string> ExportCumulativeCertificatesByType([FromQuery] CumulativeCertificatesByTypeReportParameters searchParams)
    {
        return await this.reportsService.ExportCumulativeCertificatesByTypeAsync(searchParams);
    }

    [HttpGet("car")]
    [RequirePermission(Permissions.ObterRelatorioCar)]
    public async Task<List<RegistrationAgentModel>> GetCarReport([FromQuery] CarReportParameters searchParams)
    {
        // Awaited before the service call, so the report query starts only after the certification
        // authority check completes.
        await this.requestContext.EnsureCertificationAuthoritySpecifiedAsync();

        return await this.reportsService.GetCarReportAsync(searchParams);
    }

    [HttpGet("car/csv-location")]
    [RequirePermission(Permissions.ObterRelatorioCar)]
    public async Task<string> ExportCarReport([FromQuery] CarReportParameters searchParams)
    {
        await this.requestContext.EnsureCertificationAuthoritySpecifiedAsync();

        return await this.reportsService.ExportCarReportAsync(searchParams);
    }

    [HttpGet("orders")]
    [RequirePermission(Permissions.ObterRelatorioPedidos)]
    public async Task<PaginatedSearchResponse<OrderSummary>> GetOrdersReport([FromQuery] OrdersReportSearchParams searchParams)
    {
        // The orders and order-transactions reports call a synchronous subscription check instead
        // of the certification authority check used by the car report.
        requestContext.EnsureNormalSubscriptionSpecified();

        return await this.reportsService.GetOrdersReportAsync(searchParams);
    }

    [HttpGet("orders/csv-location")]
    [RequirePermission(Permissions.ObterRelatorioPedidos)]
    public async Task<string> ExportOrdersReport([FromQuery] OrdersReportSearchParams searchParams)
    {
        requestContext.EnsureNormalSubscriptionSpecified();
        return await this.reportsService.ExportOrdersReportAsync(searchParams);
    }

    [HttpGet("order-transactions")]
    [RequirePermission(Permissions.ObterRelatorioTransacoes)]
    public async Task<PaginatedSearchResponse<OrderTransactionsReportItem>> GetOrderTransactionsReport([FromQuery] OrderTransactionsReportSearchParams searchParams)
    {
        requestContext.EnsureNormalSubscriptionSpecified();

        return await this.reportsService.GetOrderTransactionsReportAsync(searchParams);
    }

    /// <summary>
    /// Same parameters type and permission as the listing above, so an export covers the same
    /// filter the user could view.
    /// </summary>
    [HttpGet("order-transactions/csv-location")]
    [RequirePermission(Permissions.ObterRelatorioTransacoes)]
    public async Task<string> ExportOrderTransactionsReport([FromQuery] OrderTransactionsReportSearchParams searchParams)
    {
        requestContext.EnsureNormalSubscriptionSpecified();
        return await this.reportsService.ExportOrderTransactionsReportAsync(searchParams);
    }
}
