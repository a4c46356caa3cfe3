/*
 * One page of results with a total count; the constructor stores both as given and never checks
 * TotalCount against the number of Items.
 */
using System.Collections.Generic;

namespace FendaVan.Servicos.Api
{
    public class PaginatedSearchResponse<T>
    {
        public IEnumerable<T> Items { get; set; }
        public int TotalCount { get; set; }

        public PaginatedSearchResponse() { }
        public PaginatedSearchResponse(IEnumerable<T> items, int totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }
    }
}
