/*
 * Query extensions for filtering users and applications by a search term and for sorting in a
 * requested direction. The filters normalize the term with DbNormalize and test whether the stored
 * normalized name contains it; for users, the normalized email is tested too. A null or empty term
 * leaves the query unchanged. OrderBy and ThenBy choose the ascending or descending form from a
 * PaginationOrders value.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Entities
{
    public static class TextSearch
    {
        /// <summary>
        /// Matches when the normalized term appears in either the normalized name or the normalized
        /// email address.
        /// </summary>
        public static IQueryable<TUser> UserWithSearchTerm
            <TSubscription, TAgent, TUser, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
            (this IQueryable<TUser> q, string s)
            where TSubscription : EngineSubscription, ISubscription
            where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
            where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
            where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new() =>
            withSearchTerm(q, s, e => e.NormalizedName.Contains(s.DbNormalize())
                || e.NormalizedEmailAddress.Contains(s.DbNormalize()));

        public static IQueryable<TApplication> ApplicationWithSearchTerm
            <TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
            (this IQueryable<TApplication> q, string s)
            where TSubscription : EngineSubscription, ISubscription
            where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
            where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
            where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new() =>
            withSearchTerm(q, s, e => e.NormalizedName.Contains(s.DbNormalize()));

        /// <summary>
        /// The term is checked before Where is added, so the predicate, which normalizes the term,
        /// is never applied for a null or empty term.
        /// </summary>
        private static IQueryable<T> withSearchTerm<T>(
            IQueryable<T> query, string searchTerm, Expression<Func<T, bool>> predicate)
        {
            if (string.IsNullOrEmpty(searchTerm))
            {
                return query;
            }
            return query.Where(predicate);
        }

        /// <summary>
        /// Any order other than Descending sorts ascending.
        /// </summary>
        public static IOrderedQueryable<TSource> OrderBy<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> keySelector, PaginationOrders order) =>
            order switch
            {
                PaginationOrders.Descending => source.OrderByDescending(keySelector),
                _ => source.OrderBy(keySelector),
            };

        /// <summary>
        /// The default is the reverse of OrderBy: any order other than Ascending sorts descending.
        /// </summary>
        public static IOrderedQueryable<TSource> ThenBy<TSource, TKey>(this IOrderedQueryable<TSource> source, Expression<Func<TSource, TKey>> keySelector, PaginationOrders order) =>
            order switch
            {
                PaginationOrders.Ascending => source.ThenBy(keySelector),
                _ => source.ThenByDescending(keySelector),
            };
    }
}
