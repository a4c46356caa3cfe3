/*
 * Reads billing plans from the database context: single and bulk lookups by id, the default plan,
 * a paged listing converted to display models, and the plan list offered to a subscription.
 * Lookups can widen the query past global query filters. The subscription list reuses
 * SelectByIdAsync to add the subscriber's current plan when availability or the configured cap
 * leaves it out.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;
public class BillingPlanRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly ModelConverter mc;
    private readonly IOptions<BillingConfig> billingConfig;

    public BillingPlanRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        ModelConverter mc,
        IOptions<BillingConfig> billingConfig
    ) => (this.dbContext, this.exception, this.mc, this.billingConfig) =
        (dbContext, exception, mc, billingConfig);

    #region Public SELECT methods

    public async Task<BillingPlan> SelectByIdAsync(Guid id, bool includeDeleted = false)
    {
        var query = dbContext.BillingPlans.AsQueryable();
        if (includeDeleted) query = query.IgnoreQueryFilters();

        // Throws instead of returning null, so callers always get a plan; passing includeDeleted
        // also finds rows hidden by global query filters.
        return await query
                   .FirstOrDefaultAsync(bp => bp.Id == id)
               ?? throw exception.Api(ErrorCodes.BILLING_PLAN_NOT_FOUND, new { Id = id });
    }

    /// <summary>
    /// Unlike SelectByIdAsync, ids with no matching row are simply absent from the result and no
    /// error is raised; an empty ids sequence yields an empty list.
    /// </summary>
    public async Task<List<BillingPlan>> SelectByIdsAsync(IEnumerable<Guid> ids, bool includeDeleted = false)
    {
        var query = dbContext.BillingPlans.AsQueryable();

        if (includeDeleted) query = query.IgnoreQueryFilters();

        var result = await query
                           .Where(bp => ids.Contains(bp.Id))
                           .ToListAsync();

        return result;
    }

    /// <summary>
    /// Returns null when no plan is flagged as default; if several are flagged, which one comes
    /// back is not fixed because no ordering is applied.
    /// </summary>
    public async Task<BillingPlan?> GetDefaultPlanAsync()
    {
        return await dbContext.BillingPlans.FirstOrDefaultAsync(bp => bp.IsDefaultPlan);
    }

    #endregion

    #region Public LIST methods

    public async Task<PaginatedSearchResponse<BillingPlanDisplayModel>> ListPaginatedAsync(BillingPlanListParameters searchParams)
    {
        var query = dbContext.BillingPlans
            .WithSearchTerm(searchParams.Q)
            .OrderBy(p => p.DisplayOrder).AsQueryable();

        if (searchParams.IsAvailable.HasValue)
            query = query.Where(p => p.IsAvailable == searchParams.IsAvailable.Value);

        // The total is counted before Skip and Take, so it covers every matching plan; e.g. 45
        // matches with Offset 20 and Limit 10 returns items 21 to 30 and a count of 45.
        var count = await query.CountAsync();
        List<BillingPlan> items = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var listItems = items.Select(i => mc.ToListModel(i));
        return new PaginatedSearchResponse<BillingPlanDisplayModel>(listItems, count);
    }

    public async Task<List<BillingPlan>> ListAvailableForSubscriptionAsync(Subscription sub)
    {
        var plans = await dbContext.BillingPlans
                                   .Where(p => p.IsAvailable)
                                   .OrderBy(bp => bp.DisplayOrder)
                                   .Take(this.billingConfig.Value.MaxNumberOfAvailablePlansDisplayed)
                                   .ToListAsync();

        // The subscriber's own plan stays visible even when it is unavailable or falls beyond the
        // display cap; e.g. cap 3 giving A, B, C and a subscription on D yields D, A, B, C, so the
        // list can exceed the cap by one.
        if (sub.BillingPlanId.HasValue
            && !plans.Any(p => p.Id == sub.BillingPlanId))
        {
            // includeDeleted is not passed here, so a current plan hidden by global query filters
            // makes this call throw BILLING_PLAN_NOT_FOUND.
            var userPlan = await SelectByIdAsync(sub.BillingPlanId!.Value);
            plans.Insert(0, userPlan);
        }

        return plans;
    }

    #endregion
}
