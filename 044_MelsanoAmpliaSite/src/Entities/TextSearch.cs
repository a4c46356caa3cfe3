/*
 * Adds optional text filters to User, Application, Order and Certificate queries. An empty term
 * leaves the query as is. Otherwise users match on normalized name or email, applications on
 * normalized name, and orders and certificates on their keywords JSON text.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Melsano.Spa.Engine;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.Entities
{
    public static class TextSearch
    {
        public static IQueryable<User> WithSearchTerm(this IQueryable<User> q, string s)
        {
            return withSearchTerm(q, s, e => e.NormalizedName.Contains(s.DbNormalize()) || e.NormalizedEmailAddress.Contains(s.DbNormalize()));
        }

        public static IQueryable<Application> WithSearchTerm(this IQueryable<Application> q, string s)
        {
            return withSearchTerm(q, s, e => e.NormalizedName.Contains(s.DbNormalize()));
        }

        public static IQueryable<Order> WithSearchTerm(this IQueryable<Order> q, string s)
        {
            // The term is escaped so it matches the way it appears inside the stored JSON string
            // values, not in raw form.
            return withSearchTerm(q, s, e => e.KeywordsJson.Contains(getJsonEscaped(s.DbNormalize())));
        }

        public static IQueryable<Certificate> WithSearchTerm(this IQueryable<Certificate> q, string s)
        {
            return withSearchTerm(q, s, e => e.KeywordsJson.Contains(getJsonEscaped(s.DbNormalize())));
        }

        private static IQueryable<T> withSearchTerm<T>(IQueryable<T> query, string searchTerm, Expression<Func<T, bool>> predicate)
        {
            return string.IsNullOrEmpty(searchTerm) ? query : query.Where(predicate);
        }

        /// <summary>
        /// Escapes a string as it appears inside a JSON string literal (without the surrounding quotes)
        /// </summary>
        private static string getJsonEscaped(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            // For a"b, SerializeObject yields "a\"b" including the quotes, and the Substring drops
            // both quotes, leaving a\"b.
            var json = JsonConvert.SerializeObject(s);
            return json.Substring(1, json.Length - 2);
        }
    }
}
