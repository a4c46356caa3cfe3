/*
 * Adds a filter to a query only when a search term is given.
 */
using System;
using System.Linq;

namespace Melsano.TelreTo.Site.Entities
{
	public static class TextSearch
	{
		private static IQueryable<T> withSearchTerm<T>(IQueryable<T> query, string searchTerm, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
		{
			// With a null or empty term, the predicate is skipped and the query comes back
			// unfiltered.
			if (string.IsNullOrEmpty(searchTerm))
			{
				return query;
			}
			return query.Where(predicate);
		}
	}
}
