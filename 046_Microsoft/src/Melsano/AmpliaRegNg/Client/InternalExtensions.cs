/*
 * Helpers for building requests: adding the subscription header, formatting dates in invariant ISO
 * 8601 form, copying paging settings into a query string, and choosing a hash algorithm from a
 * digest's length.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Client
{
    internal static class InternalExtensions
    {
        const string SubscriptionHeaderName = "X-Subscription";

        /// <summary>
        /// With no subscription, the request is returned unchanged and no header is added.
        /// </summary>
        public static HttpRequestMessage WithSubscription(this HttpRequestMessage request, Guid? subscriptionId)
            => subscriptionId.HasValue ? request.AddHeader(SubscriptionHeaderName, subscriptionId.Value.ToString()) : request;

        /// <summary>
        /// The round-trip "o" format keeps fractional seconds and the offset, so the exact instant
        /// is sent.
        /// </summary>
        public static string ToIso8601DateTime(this DateTimeOffset dateTime) => dateTime.ToString("o", CultureInfo.InvariantCulture);

        public static string ToIso8601Date(this DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes into and returns the same collection; q is added only when non-empty, while
        /// limit, offset and order are always set, so Limit 20 and Offset 40 give "limit=20" and
        /// "offset=40".
        /// </summary>
        public static NameValueCollection WithPaginatedSearchParams(this NameValueCollection query, PaginatedSearchParams searchParams)
        {
            if (!string.IsNullOrEmpty(searchParams.Q))
                query["q"] = searchParams.Q;
            query["limit"] = searchParams.Limit.ToString(CultureInfo.InvariantCulture);
            query["offset"] = searchParams.Offset.ToString(CultureInfo.InvariantCulture);
            query["order"] = searchParams.Order.ToString();
            return query;
        }
    }

    internal static class InternalUtil
    {
        public static string ConvertToHexString(byte[] bytes) => Convert.ToHexString(bytes);

        /// <summary>
        /// Picks the algorithm whose digest has this many bytes, so a 32-byte hash gives SHA-256
        /// and any other length throws; the caller must dispose the instance.
        /// </summary>
        public static HashAlgorithm GetHashAlgorithmByLength(int byteLength) => byteLength switch
        {
            20 => SHA1.Create(),
            32 => SHA256.Create(),
            48 => SHA384.Create(),
            64 => SHA512.Create(),
            _ => throw new NotSupportedException($"Unsupported hash length: {byteLength}"),
        };
    }
}
