/*
 * Defers header work until the response is about to start: each request registers a callback and
 * then passes on down the pipeline. When the response starts, the callback asks the custom headers
 * provider for a result, writes the headers it sets and then removes the headers it lists. Because
 * the lookup waits until then, a policy set name stored later in the request items, such as by the
 * result filter attribute, still steers the choice.
 */
using Melsano.Commons.SecurityHeaders.Services;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// The security headers middleware.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "defined by HTTP abstractions")]
    internal sealed class SecurityHeadersMiddleware
    {
        private readonly RequestDelegate next;

        /// <summary>
        /// Initializes a new <seealso cref="SecurityHeadersMiddleware"/>
        /// </summary>
        /// <param name="next"></param>
        public SecurityHeadersMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        /// <summary>
        /// Executes the middleware.
        /// </summary>
        /// <param name="context">The current HTTP context.</param>
        /// <param name="customHeadersProvider">The custom header provider service</param>
        /// <returns>The task.</returns>
        public async Task InvokeAsync(HttpContext context, ICustomHeadersProvider customHeadersProvider)
        {
            // The context and the provider travel together as one tuple, because the callback
            // takes a single state object.
            context.Response.OnStarting(onResponseStarting, Tuple.Create(context, customHeadersProvider));
            await next(context);
        }

        private Task onResponseStarting(object state)
        {
            (var context, var provider) = (Tuple<HttpContext, ICustomHeadersProvider>)state;

            var customHeaders = provider.GetCustomHeaders(context);

            foreach (var header in customHeaders.SetHeaders)
            {
                context.Response.Headers[header.Key] = header.Value;
            }

            // Removals run after sets, so a header name in both lists ends up absent from the
            // response.
            foreach (var header in customHeaders.RemoveHeaders)
            {
                context.Response.Headers.Remove(header);
            }

            return Task.CompletedTask;
        }
    }
}
