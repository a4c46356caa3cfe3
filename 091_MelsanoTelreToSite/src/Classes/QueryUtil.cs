/*
 * Pages an IQueryable by counting all rows, clamping the requested size (default 10, at most 200)
 * and 1-based page index, then fetching one page and converting each row into a PaginatedList with
 * a 1-based FirstIndex.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes {
	public class QueryUtil {

		public static async Task<PaginatedList<T>> Paginate<Q,T>(
			PaginatedRequest request, IQueryable<Q> query, Converter<Q,T> converter) {

			var totalCount = await query.CountAsync();
			int start = 0, pageSize = 10;

			if (request != null) {
				if (request.PageSize != null && request.PageSize > 0) {
					pageSize = Math.Min(200, (int) request.PageSize);
				}
				if (request.PageIndex != null && request.PageIndex > 0) {
					start = ((int) request.PageIndex - 1) * pageSize;
				}
			}

			// A page past the end falls back to the first page, e.g. 25 rows, size 10, index 4
			// gives start 30, reset to 0.
			if (start >= totalCount) {
				start = 0;
			}

			List<Q> items = await query.Skip(() => start).Take(() => pageSize).ToListAsync();
			return new PaginatedList<T>() {
				Entities = items.ConvertAll(converter),
				FirstIndex = start + 1,
				TotalCount = totalCount
			};
		}
	}
}
