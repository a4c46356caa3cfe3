using System.Net;

namespace Melsano.GerenciaNet.Api;

/// <summary>
/// Error answered by the GerenciaNet API, as GerenciaNetClientException exposes it.
/// </summary>
public class ErrorModel
{
	public HttpStatusCode ErrorCode { get; set; }

	public string? ErrorName { get; set; }

	public string? ErrorMessage { get; set; }

	public List<ErrorItem>? ErrorItems { get; set; }
}

/// <summary>
/// One field error: the key, the message and the path of the field in the request.
/// </summary>
public class ErrorItem
{
	public string? Key { get; set; }

	public string? Message { get; set; }

	public string? Path { get; set; }
}

/// <summary>
/// ErrorModel.ErrorCode for an answer without a mapped status.
/// </summary>
public static class ErrorCodes
{
	public const HttpStatusCode None = 0;
}

/// <summary>
/// A request model sent as query-string parameters instead of a JSON body.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class QueryModelAttribute : Attribute
{
}
