/*
 * Fluent helpers that change a UriBuilder in place and return the same instance for chaining.
 */
using System;
using System.Web;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Utilities
{
    public static class UriBuilderExtensions
    {
        public static UriBuilder AddPathSegment(this UriBuilder uriBuilder, string segment)
        {
            if (uriBuilder == null)
                throw new ArgumentNullException(nameof(uriBuilder));

            if (String.IsNullOrEmpty(segment))
                return uriBuilder;

            // Joins with exactly one slash at the boundary: the path "/api" plus "v1" or "/v1"
            // gives "/api/v1" in both cases. Only leading slashes of the segment are trimmed.
            var path = uriBuilder.Path;

            // Ensure there's a trailing slash on the current path
            if (!path.EndsWith("/"))
                path += "/";

            // Ensure the new segment doesn't have a leading slash
            path += segment.TrimStart('/');

            uriBuilder.Path = path;
            return uriBuilder;
        }

        public static UriBuilder AddQueryParameter(this UriBuilder uriBuilder, string name, string value)
        {
            if (uriBuilder == null)
                throw new ArgumentNullException(nameof(uriBuilder));

            // ParseQueryString keeps the existing parameters, the indexer replaces any value
            // already stored under that name, and ToString encodes the result back into the query.
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query[name] = value;
            uriBuilder.Query = query.ToString();

            return uriBuilder;
        }
    }
}
