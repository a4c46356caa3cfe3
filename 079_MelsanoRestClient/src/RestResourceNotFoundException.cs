/*
 * Exception for a 404 response whose body gave both a resource name and an id, kept as properties.
 */
using System;
using System.Net.Http;

namespace Melsano.RestClient
{
    public class RestResourceNotFoundException : RestException
    {
        public string ResourceName { get; set; }

        public string ResourceId { get; set; }

        public RestResourceNotFoundException(HttpMethod verb, Uri uri, string resourceName, string resourceId)
            : base(formatErrorMessage(verb, uri, resourceName, resourceId), verb, uri)
        {
            this.ResourceName = resourceName;
            this.ResourceId = resourceId;
        }

        private static string formatErrorMessage(HttpMethod verb, Uri uri, string resourceName, string resourceId)
        {
            return string.Format("REST action {0} {1} returned resource not found: {2} {3}", verb, uri, resourceName, resourceId);
        }
    }
}
