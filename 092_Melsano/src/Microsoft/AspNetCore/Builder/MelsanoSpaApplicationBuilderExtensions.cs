/*
 * Builds the engine's ASP.NET Core middleware pipeline in a fixed order. Every stage goes through
 * step, which runs that stage's optional Before and After hooks from the options around it, so a
 * host can insert its own middleware at any point without reordering the engine's stages. Some
 * stages are switched on or off by option flags. The pipeline starts with exception handling,
 * forwarded headers and log scopes. Authentication, authorization and rate limiting follow, then
 * endpoints. The SPA fallback comes last and answers any request that nothing earlier handled.
 */
using AspNetCoreRateLimit;
using Hangfire;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// The engine's request pipeline, in the order <see cref="MelsanoSpaRequestPipelineOptions"/> describes; each step
/// runs the options' Before/After hooks around it.
/// </summary>
public static class MelsanoSpaApplicationBuilderExtensions
{
    public static IApplicationBuilder UseMelsanoSpa(this IApplicationBuilder app, Action<IEndpointRouteBuilder>? configureEndpoints = null)
    {
        // When no pipeline options are registered, a default instance is used, so the host does
        // not have to configure anything.
        var options = app.ApplicationServices.GetService<IOptions<MelsanoSpaRequestPipelineOptions>>()?.Value ?? new MelsanoSpaRequestPipelineOptions();
        return app.UseMelsanoSpa(options, configureEndpoints);
    }

    public static IApplicationBuilder UseMelsanoSpa(this IApplicationBuilder app, MelsanoSpaRequestPipelineOptions options, Action<IEndpointRouteBuilder>? configureEndpoints = null)
    {
        var services = app.ApplicationServices;
        var spaOptions = services.GetRequiredService<IOptions<MelsanoSpaOptions>>().Value;
        var environment = services.GetRequiredService<IWebHostEnvironment>();

        // This is registered first so it wraps every later stage. The error handler is resolved
        // from the request's services each time an error is handled.
        step(app, options.BeforeUseExceptionHandler, options.AfterUseExceptionHandler,
            a => a.UseExceptionHandler(errorApp => errorApp.Run(context => context.RequestServices.GetRequiredService<IAppExceptionHandler>().HandleAsync(context))));
        step(app, options.BeforeUseRequestLocalization, options.AfterUseRequestLocalization, a => a.UseRequestLocalization());
        step(app, options.BeforeUseForwardedHeaders, options.AfterUseForwardedHeaders, a => a.UseForwardedHeaders());
        // This runs after UseForwardedHeaders, which may already have replaced
        // Connection.RemoteIpAddress with the forwarded client address. The scope then lasts for
        // the rest of the request, so every later log entry carries that address.
        step(app, options.BeforeRemoteIpLogEnrichment, options.AfterRemoteIpLogEnrichment, a => a.Use(async (context, next) =>
        {
            var logger = context.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("Melsano.Spa.Engine.Requests");
            using (logger.BeginScope(new Dictionary<string, object?> { [EngineConstants.LogEnrichmentProperties.RemoteIp] = context.Connection.RemoteIpAddress?.ToString() }))
            {
                await next(context);
            }
        }));
        // Static files are served before routing and authentication, so they need no login.
        if (options.UseStaticFiles)
        {
            step(app, options.BeforeUseStaticFiles, options.AfterUseStaticFiles, a => a.UseStaticFiles());
            step(app, options.BeforeUseSpaStaticFiles, options.AfterUseSpaStaticFiles, a => a.UseSpaStaticFiles());
        }
        step(app, options.BeforeUseSecurityHeaders, options.AfterUseSecurityHeaders, a => a.UseSecurityHeaders());
        if (options.UseSwagger)
        {
            step(app, options.BeforeUseSwagger, options.AfterUseSwagger, a => a.UseSwagger());
            step(app, options.BeforeUseSwaggerUI, options.AfterUseSwaggerUI, a => a.UseSwaggerUI());
        }
        // The HttpLogging setting is read once, while the pipeline is built. Changing it
        // afterwards has no effect until the application is restarted.
        step(app, options.BeforeUseHttpLogging, options.AfterUseHttpLogging, a =>
        {
            if (services.GetRequiredService<IOptions<HttpLoggingConfig>>().Value.Enabled)
            {
                a.UseHttpLogging();
            }
        });
        step(app, options.BeforeLogScopeDefinition, options.AfterLogScopeDefinition, a => a.UseMiddleware<LoggingScopeDefinitionMiddleware>());
        // UseRouting must come before CORS, authentication and authorization, because they act on
        // the endpoint that routing selects.
        step(app, options.BeforeUseRouting, options.AfterUseRouting, a => a.UseRouting());
        if (options.UseCors)
        {
            step(app, options.BeforeUseCors, options.AfterUseCors, a => a.UseCors());
        }
        step(app, options.BeforeUseAuthentication, options.AfterUseAuthentication, a => a.UseAuthentication());
        step(app, options.BeforeUseEnginePostAuthentication, options.AfterUseEnginePostAuthentication, a => a.UseEnginePostAuthentication());
        // This runs after authentication and the engine's post-authentication step, so
        // context.User is populated when the agent and application key ids are added to the log
        // scope.
        step(app, options.BeforeRequestContextLogEnrichment, options.AfterRequestContextLogEnrichment, a => a.Use(async (context, next) =>
        {
            var logger = context.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("Melsano.Spa.Engine.Requests");
            using (logger.BeginScope(new Dictionary<string, object?>
            {
                [EngineConstants.LogEnrichmentProperties.AgentId] = Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.GetAgentId(context.User),
                [EngineConstants.LogEnrichmentProperties.ApplicationKeyId] = Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.GetApplicationKeyId(context.User),
            }))
            {
                await next(context);
            }
        }));
        step(app, options.BeforeUseAuthorization, options.AfterUseAuthorization, a => a.UseAuthorization());
        step(app, options.BeforeUseClientRateLimiting, options.AfterUseClientRateLimiting, a => a.UseClientRateLimiting());
        step(app, options.BeforeUseIpRateLimiting, options.AfterUseIpRateLimiting, a => a.UseIpRateLimiting());
        step(app, options.BeforeUseEndpoints, options.AfterUseEndpoints, a => a.UseEndpoints(endpoints =>
        {
            // Every controller requires an authenticated user unless it allows anonymous access (the sites that map their own
            // routes map the controllers the same way).
            endpoints.MapControllers().RequireAuthorization();
            // Routes from the options are mapped before the routes passed to UseMelsanoSpa.
            options.ConfigureEndpointRoutes?.Invoke(endpoints);
            configureEndpoints?.Invoke(endpoints);
        }));
        // The dashboard is reached with the ticket AdminController issues for "/hangfire".
        step(app, options.BeforeUseHangfireDashboard, options.AfterUseHangfireDashboard, a => a.UseHangfireDashboard("/hangfire", new DashboardOptions
        {
            Authorization = [new HangfireDashboardAuthorizationFilter(services.GetRequiredService<IAccessTicketProvider>())],
        }));
        step(app, options.BeforeUseApiCatchall, options.AfterUseApiCatchall, a => a.UseApiCatchall());
        // This stage adds no middleware of its own; only its Before and After hooks run at this
        // position.
        step(app, options.BeforeUseRewriter, options.AfterUseRewriter, a => { });
        step(app, options.BeforeUseSpaWrapper, options.AfterUseSpaWrapper, a => a.UseSpaWrapper());
        step(app, options.BeforeUseSpaMethodFilter, options.AfterUseSpaMethodFilter, a => a.UseSpaMethodFilter());
        // The SPA stage is last and serves the client app for any request that no earlier stage
        // completed.
        step(app, options.BeforeUseSpa, options.AfterUseSpa, a => a.UseSpa(spa =>
        {
            spa.Options.SourcePath = "ClientApp";
            // The proxy is used only in Development and only when a positive port is configured.
            // Otherwise the built SPA files under ClientApp are served.
            if (environment.IsDevelopment() && spaOptions.SpaDevelopmentServerPort > 0)
            {
                spa.UseProxyToSpaDevelopmentServer($"http://localhost:{spaOptions.SpaDevelopmentServerPort}");
            }
        }));
        return app;
    }

    /// <summary>
    /// Each hook runs only when it is set, and always in the order before, stage, after.
    /// </summary>
    private static void step(IApplicationBuilder app, Action<IApplicationBuilder>? before, Action<IApplicationBuilder>? after, Action<IApplicationBuilder> use)
    {
        before?.Invoke(app);
        use(app);
        after?.Invoke(app);
    }
}
