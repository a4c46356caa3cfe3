/*
 * Ends any request under the /api segment with a 404 error, so such paths never reach later
 * middleware. All other requests go on to the next delegate.
 */
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services;

public class ApiCatchallMiddleware : IApiCatchallMiddleware, IMiddleware
{
	private readonly PathString apiPathPrefix = new PathString("/api");

	public async Task InvokeAsync(HttpContext context, RequestDelegate next)
	{
		// The segment match ignores case and accepts /api and /API/x, but not /apix.
		if (context.Request.Path.StartsWithSegments(apiPathPrefix, System.StringComparison.OrdinalIgnoreCase))
		{
			await context.Response.WriteMiddlewareErrorAsync(StatusCodes.Status404NotFound, $"API not found: {context.Request.Method} {context.Request.Path}");
			return;
		}

		await next.Invoke(context);
	}
}
