/*
 * Optional filter helper: a null or empty search term leaves the query untouched; otherwise the
 * given predicate expression is applied.
 */
using Melsano.Spa.Engine;
using System.Linq.Expressions;

namespace Melsano.AmpliaRegNg.Site.Entities;

public static class TextSearch {
	static IQueryable<T> withSearchTerm<T>(IQueryable<T> query, string searchTerm, Expression<Func<T, bool>> predicate) {
		if( String.IsNullOrEmpty(searchTerm) ) {
			return query;
		}
		return query.Where(predicate);
	}
}
