/*
 * Adds request helpers around HttpRestClient. WithSubscription attaches a subscription header only
 * when an id is given. SendAsync appends search and pagination query parameters to the URI and
 * then sends the request.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.RestClient;
using Melsano.Spa.Api;

namespace Melsano.Amplia.Client
{
    internal static class InternalExtensions
    {
        const string SubscriptionHeaderName = "X-Subscription";
        const int DefaultPaginationLimit = 100;

        public static HttpRequestMessage WithSubscription(this HttpRequestMessage request, Guid? subscriptionId)
        {
            if (!subscriptionId.HasValue)
            {
                // With no subscription id, the request goes out unchanged and without the header.
                return request;
            }

            return request.AddHeader(SubscriptionHeaderName, subscriptionId.Value.ToString());
        }

        public static async Task<HttpResponseMessage> SendAsync(this HttpRestClient restClient, string requestUri, PaginatedSearchParams searchParams, HttpRequestMessage request)
        {
            // With no search parameters, a fresh set is used with Limit 100; Q stays null, and
            // Offset and Order keep their default values.
            searchParams = searchParams ?? new PaginatedSearchParams() { Limit = DefaultPaginationLimit };

            // Uses "&" if the URI already has a query and "?" otherwise. Q is URL-encoded, and a
            // null Q sends an empty value. For example, with "items?x=1" and Q "a b" the result
            // begins "items?x=1&q=a+b&limit=".
            requestUri = requestUri +
                (!requestUri.Contains("?") ? "?" : "&") +
                "q=" + WebUtility.UrlEncode(searchParams.Q ?? "") +
                $"&limit={searchParams.Limit}" +
                $"&offset={searchParams.Offset}" +
                $"&order={searchParams.Order}";

            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context.
            return await restClient.SendAsync(requestUri, request)
                .ConfigureAwait(false);
        }
    }
}
