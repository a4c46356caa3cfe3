/*
 * Shared HTTP plumbing for the providers. It serializes request models into UTF-8 JSON bodies with
 * Newtonsoft.Json, and it reads responses, logging a failed one with the recipient, status and
 * body before throwing.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Commons.Whatsapp;

internal static class HttpHelper
{
	public static StringContent BuildJsonContent<T>(T model, JsonSerializerSettings? jsonSettings = null)
	{
		return new StringContent(JsonConvert.SerializeObject(model, jsonSettings), Encoding.UTF8, "application/json");
	}

	/// <summary>
	/// Used only for log output: null or empty text becomes the literal "&lt;Empty&gt;".
	/// </summary>
	public static string GetContentOrEmpty(string json)
	{
		return json?.Length > 0 ? json : "<Empty>";
	}

	public static async Task<string> HandleResponseAsync(HttpResponseMessage response, string to, ILogger logger)
	{
		var statusCode = (int)response.StatusCode;
		var content = await response.Content.ReadAsStringAsync();
		var strContent = GetContentOrEmpty(content);
		// Logging runs before EnsureSuccessStatusCode throws, so the error body is recorded; the
		// caller still gets the raw content, never the "<Empty>" marker.
		if (!response.IsSuccessStatusCode)
		{
			logger.LogError("Whatsapp error sending message to {0}: Status Code {1} ReasonPhrase {2} \r\nResponse: {3} for request:\r\n{4}", to, statusCode, response.ReasonPhrase, strContent, response.RequestMessage.RequestUri);
		}
		response.EnsureSuccessStatusCode();
		return content;
	}
}
