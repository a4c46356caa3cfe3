/*
 * One page of search results, described by a total count, a next-page cursor, or both.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api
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

        /// <summary>
        /// Cursor-based constructor; when no count is passed TotalCount is -1, which stays distinct
        /// from a real total of 0.
        /// </summary>
        public PaginatedSearchResponse(IEnumerable<T> items, string nextCursor, int totalCount = -1)
        {
            Items = items;
            TotalCount = totalCount;
            NextCursor = nextCursor;
        }

        public IEnumerable<T> Items { get; set; }
        public int TotalCount { get; set; }
        public string NextCursor { get; set; }
    }
}
