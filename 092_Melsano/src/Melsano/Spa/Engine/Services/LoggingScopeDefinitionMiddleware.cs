/*
 * Middleware that copies configured request headers into a logging scope, so log entries written
 * while the rest of the pipeline runs carry those header values. The scope is disposed when the
 * downstream delegate finishes or throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services
{
    public class LoggingScopeDefinitionMiddleware
    {
        private RequestDelegate _next;
        private ILogger<LoggingScopeDefinitionMiddleware> _logger;
        private IOptions<LoggingOptions> _loggingOptions;

        public LoggingScopeDefinitionMiddleware(RequestDelegate next, ILogger<LoggingScopeDefinitionMiddleware> logger, IOptions<LoggingOptions> loggingOptions)
        {
            _next = next;
            _logger = logger;
            _loggingOptions = loggingOptions;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var scopeData = new Dictionary<string, object>();
            // Configured names missing from the request are skipped, so the scope may be empty.
            foreach (string requestHeader in _loggingOptions.Value.RequestHeaders.Where(h => context.Request.Headers.ContainsKey(h)))
            {
                scopeData[requestHeader] = context.Request.Headers[requestHeader];
            }
            // The scope wraps the awaited call, so downstream middleware logs within it.
            using(_logger.BeginScope(scopeData))
            {
                await _next(context);
            }
        }
    }
}
