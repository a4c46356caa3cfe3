/*
 * Fluent helpers that add headers to a request message and return that same message so the calls
 * can be chained.
 */
using System.Net.Http;

namespace Melsano.Datavalid.Client
{
    internal static class InternalExtensions
    {
        private const string RequestTraceIdHeader = "x-request-trace-id";
        private const string RequestTagHeader = "x-request-tag";
        
        public static HttpRequestMessage AddHeader(this HttpRequestMessage message, string name, string value)
        {
            // HttpHeaders.Add validates the name and value and throws on an invalid format.
            message.Headers.Add(name, value);
            return message;
        }

        public static HttpRequestMessage WithRequestTraceId(this HttpRequestMessage message, string value) => 
            withHeader(message, RequestTraceIdHeader, value);
        
        public static HttpRequestMessage WithRequestTag(this HttpRequestMessage message, string value) => 
            withHeader(message, RequestTagHeader, value);

        /// <summary>
        /// Added in every case, unlike the tag and trace id headers.
        /// </summary>
        public static HttpRequestMessage WithBearerToken(this HttpRequestMessage message, string token) => 
            message.AddHeader("Authorization", "Bearer " + token);
        
        /// <summary>
        /// Null, empty or whitespace values are skipped, so callers can pass optional tags and
        /// trace ids without checking them.
        /// </summary>
        private static HttpRequestMessage withHeader(this HttpRequestMessage message, string name, string value)
        {
            return !string.IsNullOrWhiteSpace(value) ? message.AddHeader(name, value) : message;
        }
    }
}
