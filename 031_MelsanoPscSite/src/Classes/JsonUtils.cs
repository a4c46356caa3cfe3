/*
 * Outbound JSON helpers. Serialize writes objects with camelCase property names and enums as
 * strings. BuildJsonRequest wraps an already serialized body in a POST request with UTF-8
 * application/json content and the credential header chosen by the authentication type.
 */
using Melsano.Psc.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Melsano.Psc.Site.Classes;

public static class JsonUtils
{
	public static string Serialize(object obj)
	{
		// Settings are built anew on each call, so no serializer state is shared between calls.
		var jsonSerializerSettings = new JsonSerializerSettings
		{
			Converters = new List<JsonConverter> { new StringEnumConverter() },
			ContractResolver = new DefaultContractResolver
			{
				NamingStrategy = new CamelCaseNamingStrategy()
			}
		};
		return JsonConvert.SerializeObject(obj, jsonSerializerSettings);
	}

	public static HttpRequestMessage BuildJsonRequest(string url, ApiAuthenticationTypes authType, string token, string stringContent)
	{
		HttpRequestMessage jsonRequest = new HttpRequestMessage(HttpMethod.Post, url);

		switch (authType) {
			// None and any unlisted type send the request with no credentials.
			case ApiAuthenticationTypes.None:
				break;
			case ApiAuthenticationTypes.Basic:
				// The token is placed in the header as given, so for Basic it must already be the
				// encoded credential string.
				jsonRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(scheme: "Basic", parameter: token);
				break;
			case ApiAuthenticationTypes.BearerToken:
				jsonRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(scheme: "Bearer", parameter: token);
				break;
			case ApiAuthenticationTypes.ApiKey:
				// API keys go in a custom header rather than in Authorization.
				jsonRequest.Headers.Add("X-Api-Key", token);
				break;
			default:
				break;
		}

		jsonRequest.Content = new StringContent(stringContent, System.Text.Encoding.UTF8, mediaType: "application/json");
		return jsonRequest;
	}
}
