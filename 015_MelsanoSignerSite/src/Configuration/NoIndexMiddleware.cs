/*
 * Adds an X-Robots-Tag "noindex" header to responses whose path starts with "/validate", ignoring
 * case.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Signer.Site.Configuration;

public class NoIndexMiddleware(RequestDelegate next)
{
	private readonly RequestDelegate next = next;

	public async Task InvokeAsync(HttpContext context)
	{
		if (context.Request.Path.ToString().StartsWith("/validate", StringComparison.InvariantCultureIgnoreCase))
		{
			// The header is added in OnStarting, so it is set just before the response headers are
			// sent, whatever later middleware does. The context is passed as state so the callback
			// captures no variables.
			context.Response.OnStarting((state) =>
			{
				var context = (HttpContext)state;
				context.Response.Headers.Append("X-Robots-Tag", "noindex");
				return Task.CompletedTask;
			}, context);
		}

		await next(context);
	}
}
