/*
 * Reads DocumentFlow records, always with the CreatedBy navigation loaded through one shared base
 * query. A single flow is fetched by id, either as null when it is absent or as an error carrying
 * the id. A subscription's flows are listed as a filtered, ordered and paged page of models
 * converted by ModelConverter.
 */
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.Signers;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Criteria;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using System.Security.Cryptography;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class DocumentFlowRepository
    {
        private readonly AppDbContext dbContext;
        private readonly BlobStorage blobStorage;
        private readonly ExceptionBuilder exception;
        private readonly ModelConverter mc;

        public DocumentFlowRepository(
            AppDbContext dbContext,
            BlobStorage blobStorage,
            ExceptionBuilder exception,
            ModelConverter mc)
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
            var df = await selectFlows()
                .FirstOrDefaultAsync(df => df.Id == id);

            return df;
        }

        public async Task<DocumentFlow> GetRequiredAsync(Guid id)
        {
            var df = await GetAsync(id)
                ?? throw exception
                    .Api(ErrorCodes.DocumentFlowDoesNotExist, new
                    {
                        id = id,
                    });

            return df;
        }

        public async Task<PaginatedSearchResponse<DocumentFlowModel>> ListBySubscriptionAsync(
            PaginatedSearchParams searchParams,
            Guid subscriptionId)
        {
            var query = selectFlows()
                .Where(df => df.SubscriptionId == subscriptionId);

            // Only DESC sorts the most recently updated flows first; any other order value sorts
            // ascending by UpdateDateUtc.
            if (searchParams.Order == PaginationOrders.DESC)
            {
                query = query.OrderByDescending(q => q.UpdateDateUtc);
            }
            else
            {
                query = query.OrderBy(q => q.UpdateDateUtc);
            }

            query = query.WithSearchTerm(searchParams.Q);

            // The total is counted after filtering and the search term but before paging. With
            // Offset 20, Limit 10 and 45 matches, the page holds items 21 to 30 while count
            // reports 45.
            var count = await query.CountAsync();

            var items = await query
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .ToListAsync();

            var response = items
                .Select(i => mc.ToModel(i));

            return new PaginatedSearchResponse<DocumentFlowModel>(response, count);
        }
    }
}
