/*
 * Three exception types describe failed calls to a face-verification server, and a constant fixes
 * the encoding of request bodies. Each exception keeps the HTTP method and URI of the request and
 * builds its message from them. The unreachable exception wraps the transport error. The HTTP
 * exception carries the status code and raw body of the answer. The deserialization exception
 * carries the status, the body and the parsing error as its inner exception.
 */
using System.Net;
using System.Net.Http;

namespace Melsano.TelreTo.Site.Services.FortFace;

/// <summary>
/// Raised when no response arrived at all, so it keeps no status or body, only the wrapped cause.
/// </summary>
public class FortFaceUnreachableException : Exception
{
    private HttpMethod _requestMethod;
    private Uri _requestUri;

    public HttpMethod RequestMethod => _requestMethod;

    public Uri RequestUri => _requestUri;

    public FortFaceUnreachableException(HttpMethod requestMethod, Uri requestUri, Exception innerException)
        : base($"Face-verification server unreachable on {requestMethod} {requestUri}", innerException)
    {
        _requestMethod = requestMethod;
        _requestUri = requestUri;
    }
}

/// <summary>
/// Raised for an answer the caller rejects by status; it has no inner exception because the request
/// itself completed.
/// </summary>
public class FortFaceHttpException : Exception
{
    private HttpMethod _requestMethod;
    private Uri _requestUri;
    private HttpStatusCode _responseStatusCode;
    private string _responseBody;

    public HttpMethod RequestMethod => _requestMethod;

    public Uri RequestUri => _requestUri;

    public HttpStatusCode ResponseStatusCode => _responseStatusCode;

    public string ResponseBody => _responseBody;

    public FortFaceHttpException(HttpMethod requestMethod, Uri requestUri, HttpStatusCode responseStatusCode, string responseBody)
        : base($"Face-verification server answered {(int)responseStatusCode} on {requestMethod} {requestUri}: {responseBody}")
    {
        _requestMethod = requestMethod;
        _requestUri = requestUri;
        _responseStatusCode = responseStatusCode;
        _responseBody = responseBody;
    }
}

/// <summary>
/// Raised when a response arrived but its body could not be turned into the expected type; the raw
/// body is kept for diagnosis.
/// </summary>
public class FortFaceDeserializationException : Exception
{
    private HttpMethod _requestMethod;
    private Uri _requestUri;
    private HttpStatusCode _responseStatusCode;
    private string _responseBody;

    public HttpMethod RequestMethod => _requestMethod;

    public Uri RequestUri => _requestUri;

    public HttpStatusCode ResponseStatusCode => _responseStatusCode;

    public string ResponseBody => _responseBody;

    public FortFaceDeserializationException(HttpMethod requestMethod, Uri requestUri, HttpStatusCode responseStatusCode, string responseBody, Exception innerException)
        : base($"Face-verification server response to {requestMethod} {requestUri} could not be read: {responseBody}", innerException)
    {
        _requestMethod = requestMethod;
        _requestUri = requestUri;
        _responseStatusCode = responseStatusCode;
        _responseBody = responseBody;
    }
}

public static class FortFaceConstants
{
    /// <summary>
    /// Request bodies are sent as UTF-8 JSON.
    /// </summary>
    public static readonly System.Text.Encoding ApiEncoding = System.Text.Encoding.UTF8;
}
