/*
 * Exposes read-only GET endpoints for manual validation statistics, gated for the whole class by a
 * feature check and a stats permission. Each action binds its parameters from the query string and
 * passes them to the injected stats service, returning that result unchanged.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services.Bio.ManualValidation;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[RequireBioManualValidationEnabled]
[RequirePermission(Permissions.BioManualValidationStats, true)]
[ApiController]
[Route("api/bio/manual-validations/stats")]
public class BioManualValidationStatsController : ControllerBase
{
    private readonly BioManualValidationStatsService _statsService;
    public BioManualValidationStatsController(BioManualValidationStatsService statsService)
    {
        _statsService = statsService;
    }

    [HttpGet]
    public async Task<BioManualValidationStatsModel> Get([FromQuery] BioManualValidationStatsSearchParams searchParams)
    {
        return await _statsService.GetAsync(searchParams);
    }

    /// <summary>
    /// The latest manual validation of every analysis, paginated and
    /// filterable.
    /// </summary>
    [HttpGet("analyses")]
    public async Task<Spa.Api.PaginatedSearchResponse<BioManualValidationLatestAnalysisModel>> ListAnalyses(
        [FromQuery] BioManualValidationAnalystListSearchParams searchParams)
    {
        // Unlike Get, this call leaves the service's first argument at its default value, so only
        // the bound search parameters come from the request.
        return await _statsService.ListAnalysesAsync(default, searchParams);
    }
}
