/*
 * Offers a private query helper that adds a filter predicate only when a search term is present.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Psc.Site.Entities
{
	public static class TextSearch
	{
		private static IQueryable<T> withSearchTerm<T>(IQueryable<T> query, string searchTerm, Expression<Func<T, bool>> predicate)
		{
			// A null or empty term returns the query unfiltered, and the predicate is never
			// applied.
			if (string.IsNullOrEmpty(searchTerm)) return query;
			query = query.Where(predicate);
			return query;
		}
	}
}
