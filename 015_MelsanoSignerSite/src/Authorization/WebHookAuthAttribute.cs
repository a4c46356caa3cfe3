using System.Security.Cryptography;
using System.Text;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Payments.Settings;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Authorization;

/// <summary>
/// Authenticates an inbound gateway webhook by its sender's scheme: Iugu sends the webhooks auth key of the
/// payment gateway settings as its Authorization header; NFE.io signs the body with the webhook secret key
/// (HMAC-SHA1, "X-Hub-Signature: sha1=hex"). A sender with no key configured is refused.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class WebHookAuthAttribute(AuthorizationSpecifier specifier) : Attribute, IAsyncAuthorizationFilter
{
	public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
	{
		var request = context.HttpContext.Request;
		var services = context.HttpContext.RequestServices;
		bool valid;
		if (specifier == AuthorizationSpecifier.IuguAuth)
		{
			var key = services.GetRequiredService<IPaymentGatewaySettingsProvider>().Get().Iugu?.WebhooksAuthKey;
			valid = !string.IsNullOrEmpty(key) && fixedTimeEquals(request.Headers.Authorization.ToString(), key);
		}
		else
		{
			var secret = services.GetRequiredService<IOptions<NFEioConfig>>().Value.WebhookSecretKey;
			request.EnableBuffering();
			using var body = new MemoryStream();
			await request.Body.CopyToAsync(body);
			request.Body.Position = 0;
			valid = !string.IsNullOrEmpty(secret) && fixedTimeEquals(request.Headers["X-Hub-Signature"].ToString(),
				"sha1=" + Convert.ToHexString(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secret), body.ToArray())).ToLowerInvariant());
		}
		if (!valid)
		{
			context.Result = new UnauthorizedResult();
		}
	}

	private static bool fixedTimeEquals(string received, string expected)
		=> CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(received), Encoding.UTF8.GetBytes(expected));
}
