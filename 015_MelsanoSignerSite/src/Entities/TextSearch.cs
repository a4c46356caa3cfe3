/*
 * Adds WithSearchTerm extension methods that narrow queries of users, contacts, certificates,
 * folders, subscriptions, documents, flows, plans, blocked recipients and templates by a text
 * term. Most of them hand a predicate to the private withSearchTerm helper, which skips filtering
 * on a null or empty term. The SubscriptionContact overloads make the same check themselves and
 * take their predicate from SubscriptionContactPredicates, and one User overload takes its
 * predicate from UserPredicates.
 */
using System.Linq.Expressions;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities.Predicates;
using Melsano.Spa.Engine.Entities;
using LinqKit;

namespace Melsano.Signer.Site.Entities
{
    public static class TextSearch
    {
        /// <summary>
        /// Name and email are matched with the raw term. Identifiers are matched with the term
        /// stripped of special characters, across both the main Identifier and every entry in
        /// Identifiers.
        /// </summary>
        public static IQueryable<User> WithSearchTerm(this IQueryable<User> q, string s)
        {
            var normalized = s.RemoveSpecialCharacters();

            return q.withSearchTerm(s, e =>
                 e.Name.Contains(s) ||
                 e.EmailAddress.Contains(s) ||
                 e.Identifier.Contains(normalized) ||
                 e.Identifiers.Any(i => i.Value.Contains(normalized)));
        }

        /// <summary>
        /// The user term search of the predicates (the default identifier where it is searchable,
        /// the social name where enabled).
        /// </summary>
        public static IQueryable<User> WithSearchTerm(this IQueryable<User> q, string s, bool useDefaultIdentifier, bool useSocialName)
            => q.withSearchTerm(s, UserPredicates.TermMatcher(s ?? string.Empty, useDefaultIdentifier, useSocialName));

        /// <summary>
        /// Returns the query untouched for a null or empty term. Otherwise the caller chooses
        /// whether the default identifier is searched.
        /// </summary>
        public static IQueryable<SubscriptionContact> WithSearchTerm(this IQueryable<SubscriptionContact> q, string s, bool useDefaultIdentifier)
        {
            if (string.IsNullOrEmpty(s)) return q;
            return q.Where(SubscriptionContactPredicates.TermMatcher(s, searchDefaultIdentifier: useDefaultIdentifier));
        }

        /// <summary>
        /// Unlike the user search, the holder identifier is matched with the raw term, not a
        /// cleaned one.
        /// </summary>
        public static IQueryable<Certificate> WithSearchTerm(this IQueryable<Certificate> q, string s)
        {
            return q.withSearchTerm(s, e => e.HolderName.Contains(s)
            || e.HolderIdentifier.Contains(s));
        }

        public static IQueryable<Folder> WithSearchTerm(this IQueryable<Folder> q, string s)
        {
            return q.withSearchTerm(s, e => e.Name.Contains(s));
        }

        public static IQueryable<Subscription> WithSearchTerm(this IQueryable<Subscription> q, string s)
        {
            return q.withSearchTerm(s, e => e.Name.Contains(s) || e.Identifier.Contains(s));
        }

        /// <summary>
        /// Matches the owner's name rather than the subscription's own name.
        /// </summary>
        public static IQueryable<Subscription> WithPersonalSubscriptionNameSearchTerm(this IQueryable<Subscription> q, string s)
        {
            return q.withSearchTerm(s, e => e.Owner.Name.Contains(s));
        }

        public static IQueryable<Document> WithSearchTerm(this IQueryable<Document> q, string s)
        {
            return q.withSearchTerm(s, e => e.Name.Contains(s));
        }

        public static IQueryable<DocumentFlow> WithSearchTerm(this IQueryable<DocumentFlow> q, string s)
        {
            return q.withSearchTerm(s, df => df.Name.Contains(s));
        }

        public static IQueryable<BillingPlan> WithSearchTerm(this IQueryable<BillingPlan> q, string s)
        {
            return q.withSearchTerm(s, pb => pb.Name.Contains(s));
        }

        public static IQueryable<BlockedRecipient> WithSearchTerm(this IQueryable<BlockedRecipient> q, string s)
        {
            return q.withSearchTerm(s, e => e.Recipient.Contains(s));
        }

        public static IQueryable<Template> WithSearchTerm(this IQueryable<Template> q, string s)
        {
            return q.withSearchTerm(s, t => t.Name.Contains(s));
        }

        /// <summary>
        /// Works like the other contact overload, but the default identifier is always searched.
        /// </summary>
        public static IQueryable<SubscriptionContact> WithSearchTerm(this IQueryable<SubscriptionContact> q, string s)
        {
            if (string.IsNullOrEmpty(s)) return q;
            return q.Where(SubscriptionContactPredicates.TermMatcher(s, searchDefaultIdentifier: true));
        }

        // Generic way to filter the query using the given search term!
        // If the search term is null or empty, return the query unchanged.
        // Otherwise, apply the given predicate to the query and return the result.
        private static IQueryable<T> withSearchTerm<T>(this IQueryable<T> query, string searchTerm, Expression<Func<T, bool>> predicate)
        {
            // Null and empty terms both leave the query unfiltered. A whitespace-only term is not
            // empty, so the predicate is still applied with it.
            if (string.IsNullOrEmpty(searchTerm))
            {
                return query;
            }

            return query.Where(predicate);
        }
    }
}
