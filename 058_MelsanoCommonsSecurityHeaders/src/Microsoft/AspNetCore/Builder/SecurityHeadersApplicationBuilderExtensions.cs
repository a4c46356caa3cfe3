using Melsano.Commons.SecurityHeaders;

namespace Microsoft.AspNetCore.Builder
{
    /// <summary>
    /// Container for <see cref="IApplicationBuilder"/> extensions to add the Security Headers middleware.
    /// </summary>
    public static class SecurityHeadersApplicationBuilderExtensions
    {
        /// <summary>
        /// Adds the security headers middleware to the request pipeline.
        /// </summary>
        /// <param name="app">The application builder.</param>
        /// <returns>The application builder.</returns>
        public static IApplicationBuilder UseSecurityHeaders(this IApplicationBuilder app)
        {
            // Fails at startup instead of on the first request.
            ArgumentNullException.ThrowIfNull(app);

            // The middleware only installs a callback, so headers are applied for anything that
            // writes a response after this point in the pipeline.
            return app.UseMiddleware<SecurityHeadersMiddleware>();
        }
    }
}
