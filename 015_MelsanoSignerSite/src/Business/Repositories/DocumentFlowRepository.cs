/*
 * Reads document flows from the EF Core context, always with their CreatedBy agent loaded through
 * selectFlows. Single lookups return null or throw FLOW_NOT_FOUND. Subscription listings are
 * filtered, ordered, searched, counted and paged, and only then converted to API models by
 * ModelConverter.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentFlowRepository
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly ExceptionBuilder exception;
    private readonly ModelConverter mc;

    public DocumentFlowRepository(AppDbContext dbContext, BlobStorage blobStorage, ExceptionBuilder exception, ModelConverter mc)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.exception = exception;
        this.mc = mc;
    }

    private IQueryable<DocumentFlow> selectFlows()
    {
        return dbContext.DocumentFlows
            .Include(df => df.CreatedBy);
    }
    public async Task<DocumentFlow?> GetAsync(Guid id)
    {
        DocumentFlow? document = await selectFlows().FirstOrDefaultAsync(df => df.Id == id);

        return document;
    }
    public async Task<DocumentFlow> GetRequiredAsync(Guid id)
    {
        DocumentFlow? document = await GetAsync(id);

        return document ?? throw exception.Api(ErrorCodes.FLOW_NOT_FOUND, new { id });
    }

    public async Task<PaginatedSearchResponse<DocumentFlowModel>> ListBySubscriptionAsync(PaginatedSearchParams searchParams, Guid subscriptionId)
    {
        // Ordering is by UpdateDateUtc, descending only when Order is Desc and ascending for any
        // other value. The count is taken before Skip/Take, so it is the total number of matches:
        // 35 matches with Offset 20 and Limit 10 give count 35 and items 21 to 30.
        var query = selectFlows().Where(df => df.SubscriptionId == subscriptionId);

        //INFO: ordering
        if (searchParams.Order == PaginationOrders.Desc)
            query = query.OrderByDescending(q => q.UpdateDateUtc);
        else
            query = query.OrderBy(q => q.UpdateDateUtc);

        //INFO:search
        query = query.WithSearchTerm(searchParams.Q);

        //INFO: count
        int count = await query.CountAsync();

        //INFO: limit and offset
        var agents = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();

        // Only the current page is converted to DocumentFlowModel, and the response pairs it with
        // the full count.
        var agentModels = agents.Select(i => mc.ToModel(i));

        return new PaginatedSearchResponse<DocumentFlowModel>(agentModels, count);
    }
}
