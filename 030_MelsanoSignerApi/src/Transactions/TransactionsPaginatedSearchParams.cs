/*
 * Filters transactions by an optional type and a UTC date range, with paging set by PageIndex and
 * PageSize.
 */
using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.Transactions
{
    public class TransactionsPaginatedSearchParams : PaginatedSearchParams
    {
        public TransactionTypes? Type { get; set; }
        public DateTimeOffset? StartDateUtc { get; set; } 
        public DateTimeOffset? EndDateUtc { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    } 
}
