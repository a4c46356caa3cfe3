/*
 * Provides fluent helpers for building audit requests. They add an optional subscription header,
 * format dates as ISO 8601 text, and copy paging and search parameters into a query-string
 * collection.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net.Http;
using Melsano.Spa.Api;

namespace Melsano.Audit.Client
{
    internal static class InternalExtensions
    {
        private const string SubscriptionHeaderName = "X-Subscription";
        
        public static HttpRequestMessage WithSubscription(this HttpRequestMessage request, Guid? subscriptionId)
        {
            // A null id leaves the request unchanged, so callers can pass their optional value
            // straight through.
            if (subscriptionId == null)
                return request;
            
            return request.AddHeader(SubscriptionHeaderName, subscriptionId.Value.ToString());
        }
        
        public static string ToIso8601DateTime(this DateTimeOffset dateTime)
        {
            // Converts to UTC first, so the round-trip format always ends with a Z suffix instead
            // of a local offset.
            return dateTime.UtcDateTime.ToString("o", CultureInfo.InvariantCulture);
        }
        
        public static string ToIso8601Date(this DateTime date)
        {
            // Writes only the calendar date with zero padding, so year 7 becomes 0007. Time and
            // Kind are ignored.
            return $"{date.Year:D4}-{date.Month:D2}-{date.Day:D2}";
        }
        
        public static NameValueCollection WithPaginatedSearchParams(this NameValueCollection query, PaginatedSearchParams searchParams)
        {
            // Null parameters leave the query untouched. Otherwise offset, limit and order are
            // always written, while q and cursor are added only when they are not empty.
            if (searchParams != null)
            {
                query["offset"] = searchParams.Offset.ToString();
                query["limit"] = searchParams.Limit.ToString();
                query["order"] = searchParams.Order.ToString();
            
                if (!String.IsNullOrEmpty(searchParams.Q))
                    query["q"] = searchParams.Q;
                if (!String.IsNullOrEmpty(searchParams.Cursor))
                    query["cursor"] = searchParams.Cursor;
            }

            return query;
        }
    }
}
