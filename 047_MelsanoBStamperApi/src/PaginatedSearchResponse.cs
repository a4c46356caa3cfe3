/*
 * Holds one page of results plus a TotalCount that is set separately and never checked against
 * Items.
 */
using System.Collections.Generic;

namespace Melsano.BStamper.Api
{
    public class PaginatedSearchResponse<T>
    {
        public IEnumerable<T>? Items { get; set; }
        public int TotalCount { get; set; }

        /// <summary>
        /// Leaves Items null and TotalCount at 0.
        /// </summary>
        public PaginatedSearchResponse()
        {

        }

        /// <summary>
        /// Stores the given items reference as is, without enumerating it.
        /// </summary>
        public PaginatedSearchResponse(IEnumerable<T> items, int totalCount)
        {
            this.Items = items;
            this.TotalCount = totalCount;
        }
    }
}
