/*
 * Helpers used by the client to build requests: one adds an optional subscription header, the
 * other appends search and paging parameters to a query string before sending.
 */
using Melsano.RestClient;
using Melsano.Spa.Api;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Scanner.Client
{
    internal static class InternalExtensions
    {
        private const string SubscriptionHeaderName = "X-Subscription";
        private const int DefaultPaginationLimit = 100;

        public static HttpRequestMessage WithSubscription(this HttpRequestMessage request, Guid? subscriptionId)
        {
            // With a null subscription id, the request is returned unchanged and no header is
            // added.
            if (!subscriptionId.HasValue) return request;

            return request.AddHeader(SubscriptionHeaderName, subscriptionId.Value.ToString());
        }

        public static async Task<HttpResponseMessage> SendAsync(this HttpRestClient restClient, string requestUri, PaginatedSearchParams searchParams, HttpRequestMessage request)
        {
            // The default limit of 100 applies only when no search parameters are passed at all.
            searchParams = searchParams ?? new PaginatedSearchParams { Limit = DefaultPaginationLimit };

            // Uses "&" if the URI already has a query and "?" otherwise. Q is URL-encoded, so
            // "a&b" is sent as "q=a%26b"; a null Q is sent as an empty "q=".
            requestUri +=
                (!requestUri.Contains("?") ? "?" : "&") +
                "q=" + WebUtility.UrlEncode(searchParams.Q ?? "") +
                $"&limit={searchParams.Limit}" +
                $"&offset={searchParams.Offset}" +
                $"&order={searchParams.Order}";

            return await restClient.SendAsync(requestUri, request).ConfigureAwait(false);
        }
    }
}
