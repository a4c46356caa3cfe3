/*
 * Wraps one page of items with TotalCount. The two-argument constructor stores both as given, so
 * TotalCount need not match the page size, while the empty constructor leaves Items null.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api
{
    public class PaginatedSearchResponse<T>
    {
        public PaginatedSearchResponse()
        {
        }

        public PaginatedSearchResponse(IEnumerable<T> items, int totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }

        public IEnumerable<T> Items { get; set; }
        public int TotalCount { get; set; }
    }
}
