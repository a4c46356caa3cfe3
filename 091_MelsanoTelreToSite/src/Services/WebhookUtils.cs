/*
 * Builds outgoing webhook POST requests: BuildRequest adds an auth header chosen by the settings'
 * auth type and attaches the body as UTF-8 JSON produced by Serialize.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services;

public static class WebhookUtils
{
	public static string Serialize(object obj) => JsonConvert.SerializeObject(obj, Util.GetSystemSerializerSettings());

	public static HttpRequestMessage BuildRequest(object body, WebhookSettings webhookSettings, IDataProtectionProvider dataProtectionProvider)
	{
		var request = new HttpRequestMessage(HttpMethod.Post, webhookSettings.Url);

		var secret = webhookSettings.Secret;
		// A null or empty secret sends no auth header, and an auth type with no case here adds
		// none either.
		if (!string.IsNullOrEmpty(secret)) {
			switch (webhookSettings.AuthType) {
				case WebhookAuthenticationTypes.Basic:
					// The secret is used as the header value unchanged, so for Basic it must
					// already be encoded credentials.
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", secret);
					break;
				case WebhookAuthenticationTypes.Bearer:
					request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", secret);
					break;
				case WebhookAuthenticationTypes.ApiKey:
					request.Headers.Add("X-Api-Key", secret);
					break;
			}
		}

		request.Content = new StringContent(Serialize(body), Encoding.UTF8, "application/json");

		return request;
	}
}
