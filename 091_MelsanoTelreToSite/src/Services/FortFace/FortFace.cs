using System.Net;
using System.Net.Http;

namespace Melsano.TelreTo.Site.Services.FortFace;

/// <summary>
/// Errors raised by the face-verification client.
/// </summary>
public class FortFaceUnreachableException : Exception
{
    private HttpMethod _requestMethod;
    private Uri _requestUri;

    public HttpMethod RequestMethod => _requestMethod;

    public Uri RequestUri => _requestUri;
}

/// <summary>
/// Its members keep the request and the response status and body for diagnosis.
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
}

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
}
