/*
 * Fluent header helpers: each adds a header to the request and returns that same request for
 * chaining.
 */
namespace Melsano.GerenciaNet.Client;

static class InternalExtensions
{
	public static HttpRequestMessage AddHeader(this HttpRequestMessage message, string name, string value)
	{
		message.Headers.Add(name, value);
		return message;
	}

	public static HttpRequestMessage WithBearerToken(this HttpRequestMessage message, string token) =>
		message.AddHeader("Authorization", $"Bearer {token}");
}
