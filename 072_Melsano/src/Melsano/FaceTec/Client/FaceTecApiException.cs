using System;

namespace Melsano.FaceTec.Client;

public class FaceTecApiException : Exception
{
    /// <summary>
    /// Raised by this assembly and by exceptions derived from it (the site's FaceTec processing
    /// error); callers just catch it.
    /// </summary>
    protected internal FaceTecApiException(string message) : base(message) {}
    protected internal FaceTecApiException(string message, Exception innerException) : base(message, innerException) {}
    protected internal FaceTecApiException(string message, Exception innerException, System.Net.HttpStatusCode statusCode) : base(message, innerException)
    {
        StatusCode = statusCode;
    }

    /// <summary>
    /// The HTTP status of a response that did not indicate success; null for other failures.
    /// </summary>
    public System.Net.HttpStatusCode? StatusCode { get; }
}
