/*
 * Wraps each HTTP request in a logging scope holding the values of the request headers named in
 * LoggingOptions.RequestHeaders, so log entries written while the rest of the pipeline runs can
 * carry those header values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Middleware to add custom logging scopes to all log messages issued under the same HTTP requests
/// </summary>
public class LoggingScopeDefinitionMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<LoggingScopeDefinitionMiddleware> logger;
    private readonly IOptions<LoggingOptions> loggingOptions;

    public LoggingScopeDefinitionMiddleware(
        RequestDelegate next,
        ILogger<LoggingScopeDefinitionMiddleware> logger, IOptions<LoggingOptions> loggingOptions)
    {
        this.next = next;
        this.logger = logger;
        this.loggingOptions = loggingOptions;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        Dictionary<string, object> dct = new();
        // Only configured headers that are present on the request are added; absent ones are
        // skipped rather than logged as empty.
        foreach (string h in loggingOptions.Value.RequestHeaders.Where(h => context.Request.Headers.ContainsKey(h)))
        {
            var hv = (dynamic) context.Request.Headers[h];
            dct[h] = hv;
        }
        // The scope is disposed once the downstream pipeline finishes, so these header values
        // cover only this request's logging.
        using (this.logger.BeginScope(dct))
        {
            await this.next.Invoke(context);
        }
    }
}
