using System;
using System.Net.Http;
using Melsano.RestClient;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// The TelreTo API refused a request because a validation failed (error code ValidationFailed); carries the
    /// validation results it answered.
    /// </summary>
    public class ValidationException : RestException
    {
        public ValidationResults ValidationResults { get; }

        public ValidationException(HttpMethod verb, Uri uri, ValidationResults validationResults)
            : base($"Validation failed: {validationResults}", verb, uri)
        {
            ValidationResults = validationResults;
        }
    }
}
