/*
 * Exception for a 403 response whose body named both the resource and its id; it keeps those, plus
 * the optional operation, as properties.
 */
using System;
using System.Net.Http;

namespace Melsano.RestClient
{
    public class RestForbiddenOperationException : RestException
    {
        public string ResourceName { get; set; }

        public string ResourceId { get; set; }

        public string Operation { get; set; }

        public RestForbiddenOperationException(HttpMethod verb, Uri uri, string resourceName, string resourceId, string operation = null)
            : base(formatErrorMessage(verb, uri, resourceName, resourceId, operation), verb, uri)
        {
            this.ResourceName = resourceName;
            this.ResourceId = resourceId;
            this.Operation = operation;
        }

        private static string formatErrorMessage(HttpMethod verb, Uri uri, string resourceName, string resourceId, string operation)
        {
            if (string.IsNullOrEmpty(operation))
            {
                return string.Format("REST action {0} {1} returned forbidden access to: {2} {3}", verb, uri, resourceName, resourceId);
            }
            return string.Format("REST action {0} {1} returned forbidden access to: {2} {3} (operation: {4})", verb, uri, resourceName, resourceId, operation);
        }
    }
}
