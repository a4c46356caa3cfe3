/*
 * Turns a failed HTTP response into an exception whose message gives method, URL, status and body,
 * and whose Error property holds an ErrorModel built from the response. An empty body yields
 * ErrorCodes.None, the listed statuses map the API's error JSON, and any other status keeps the
 * raw body.
 */
using System.Net;
using System.Text;
using Melsano.GerenciaNet.Api;
using Newtonsoft.Json;

namespace Melsano.GerenciaNet.Client;

/// <inheritdoc />
/// <param name="verb">The HTTP method used for the request</param>
/// <param name="uri">The URL being providered</param>
/// <param name="statusCode">The HTTP return code from the service being processed</param>
/// <param name="content">Additional information within the HTTP Context</param>
public class GerenciaNetClientException : Exception
{
	public ErrorModel Error { get; private set; }

	public GerenciaNetClientException(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string? content = null,
		Exception? innerException = null)
		: base(getMessage(verb, uri, statusCode, content), innerException)
	{
		if (string.IsNullOrEmpty(content))
		{
			Error = new ErrorModel
			{
				ErrorCode = ErrorCodes.None
			};
			return;
		}

		// The body is parsed for every status before the switch, including statuses that take the
		// default branch.
		var errorModel = JsonConvert.DeserializeObject<GerenciaNetErrorModel>(content);

		switch (statusCode)
		{
			case HttpStatusCode.BadRequest:
			case HttpStatusCode.Unauthorized:
			case HttpStatusCode.Forbidden:
			case HttpStatusCode.NotFound:
			case HttpStatusCode.Conflict:
			case HttpStatusCode.UnprocessableEntity:
			case HttpStatusCode.InternalServerError:
				// The name and message fall back to the error and error_description fields when
				// nome and mensagem are absent.
				Error = new ErrorModel
				{
					ErrorCode = statusCode,
					ErrorName = errorModel!.Name ?? errorModel!.Error,
					ErrorMessage = errorModel!.Message ?? errorModel!.ErrorDescription,
					ErrorItems = parseGerenciaNetErrorList(errorModel!.Erros)
				};
				break;

			default:
				// For example, a 503 gives the name "ServiceUnavailable" and the raw body as its
				// message.
				Error = new ErrorModel
				{
					ErrorCode = ErrorCodes.None,
					ErrorName = statusCode.ToString(),
					ErrorMessage = content
				};
				break;
		}
	}

	private List<ErrorItem>? parseGerenciaNetErrorList(List<GerenciaNetErrorItem>? errors)
	{
		// A missing list stays null instead of becoming empty.
		if (errors == null)
		{
			return null;
		}

		return errors.ConvertAll(e => new ErrorItem
		{
			Key = e.Chave,
			Message = e.Mensagem,
			Path = e.Caminho
		});
	}

	/// <summary>
	/// Static because the base constructor call needs it before the instance exists.
	/// </summary>
	private static string getMessage(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string? content)
	{
		var stringBuilder =
			new StringBuilder($"GerenciaNet error: action {verb.Method} {uri.AbsoluteUri} returned HTTP error {statusCode}");

		if (!string.IsNullOrEmpty(content))
		{
			stringBuilder.Append($".{Environment.NewLine}Content: {content}");
		}

		return stringBuilder.ToString();
	}
}
