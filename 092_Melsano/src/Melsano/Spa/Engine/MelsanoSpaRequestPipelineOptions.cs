using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using System;

/// <summary>
/// Provides configuration options for customizing the request handling pipeline in a Melsano SPA application.
/// </summary>
/// <remarks>Use this class to control the behavior and ordering of middleware, endpoints, and other request
/// processing components when setting up a Melsano single-page application. All members are optional unless otherwise
/// specified. This configuration object is typically used during application startup to tailor request routing,
/// middleware execution, and static file serving to the needs of the application.</remarks>
namespace Melsano.Spa.Engine
{
    /// <summary>
    /// Configuration options for customizing the Melsano SPA engine request pipeline.
    /// All members are optional unless the engine explicitly requires them.
    /// </summary>
    public class MelsanoSpaRequestPipelineOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether static files should be served.
        /// </summary>
        public bool UseStaticFiles { get; set; } = true;


        /// <summary>
        /// Gets or sets a value indicating whether Swagger middleware should be used.
        /// </summary>
        public bool UseSwagger { get; set; } = true;


        /// <summary>
        /// Gets or sets a delegate that configures endpoint routing for the application.
        /// </summary>
        /// <remarks>Set this property to customize the route table for incoming requests. The delegate is
        /// invoked during application startup to register endpoints. If <see langword="null"/>, no custom endpoint
        /// configuration is applied.</remarks>
        public Action<IEndpointRouteBuilder>? ConfigureEndpointRoutes { get; set; }


        /// <summary>
        /// Determines whether to enable Cross-Origin Resource Sharing (CORS) middleware.
        /// </summary>
        /// <remarks>Set this property to <see langword="true"/> to allow cross-origin requests, or <see
        /// langword="false"/> to block them. Enabling CORS is typically required when the application needs to be
        /// accessed from web clients hosted on different domains.</remarks>
        public bool UseCors { get; set; }

        // ---------------------------------------------------------
        // EXCEPTION HANDLING
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the exception handler middleware is added to the pipeline.
        /// </summary>
        /// <remarks>Use this property to specify a custom initialization or configuration step that should
        /// occur immediately before the exception handler middleware is registered. This can be useful for adding other
        /// middleware, configuring settings, or performing setup before exception handling is enabled.</remarks>
        public Action<IApplicationBuilder>? BeforeUseExceptionHandler { get; set; }


        /// <summary>
        /// Gets or sets the action to execute after the exception handler middleware has been registered in the
        /// application pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseExceptionHandler { get; set; }


        // ---------------------------------------------------------
        // REQUEST LOCALIZATION
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application uses request localization middleware.
        /// </summary>
        public Action<IApplicationBuilder>? BeforeUseRequestLocalization { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application uses request localization middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseRequestLocalization { get; set; }


        // ---------------------------------------------------------
        // FORWARDED HEADERS / REMOTE IP ENRICHMENT
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application uses forwarded headers middleware.
        /// </summary>
        public Action<IApplicationBuilder>? BeforeUseForwardedHeaders { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application uses forwarded headers middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseForwardedHeaders { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke before the remote IP log enrichment middleware is added to the
        /// application pipeline.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the application builder before
        /// remote IP logging enrichment middleware is registered. This can be helpful for customizing middleware
        /// ordering or injecting additional middleware that depends on the remote IP address being available. The
        /// delegate receives the current IApplicationBuilder instance for further configuration.</remarks>
        public Action<IApplicationBuilder>? BeforeRemoteIpLogEnrichment { get; set; }


        /// <summary>
        /// Gets or sets a delegate to execute after the remote IP address is resolved and before log enrichment is
        /// performed.
        /// </summary>
        /// <remarks>Set this property to customize the middleware pipeline immediately after the remote IP
        /// address is available, but before logs are enriched with additional information. The delegate receives the
        /// current IApplicationBuilder instance for further configuration. This can be useful for integrating custom
        /// diagnostics or modifying request handling based on the remote IP.</remarks>
        public Action<IApplicationBuilder>? AfterRemoteIpLogEnrichment { get; set; }


        // ---------------------------------------------------------
        // STATIC FILES
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application uses static files middleware.
        /// </summary>
        public Action<IApplicationBuilder>? BeforeUseStaticFiles { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application uses static files middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseStaticFiles { get; set; }


        /// <summary>
        /// Invoked before the application configures static file serving for Single Page Application (SPA) assets.
        /// </summary>
        /// <remarks>Use this delegate to perform custom configuration or middleware addition immediately
        /// before SPA static file middleware is added to the request pipeline. This can be useful for scenarios such as
        /// customizing caching headers, enabling additional logging, or conditionally modifying the request processing
        /// pipeline based on environment or requirements. The delegate receives the current
        /// IApplicationBuilder instance, allowing for flexible pipeline modifications.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSpaStaticFiles { get; set; }


        /// <summary>
        /// Gets or sets a delegate to execute after the application has enabled Single Page Application (SPA) static
        /// file handling.
        /// </summary>
        /// <remarks>Use this property to customize the application pipeline immediately after SPA static
        /// files are configured. This can be useful for adding custom middleware or logic that should run only after SPA
        /// files are set up to be served.</remarks>
        public Action<IApplicationBuilder>? AfterUseSpaStaticFiles { get; set; }


        // ---------------------------------------------------------
        // SECURITY HEADERS
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before security header middleware is added to the request pipeline.
        /// </summary>
        /// <remarks>Use this property to specify additional configuration or middleware that should run
        /// immediately before security headers are applied. This can be useful for scenarios such as adding
        /// authentication, logging, or custom header processing prior to security header enforcement. If not set,
        /// no additional actions are performed before security headers are used.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSecurityHeaders { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application has applied security header middleware to the
        /// request pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseSecurityHeaders { get; set; }


        // ---------------------------------------------------------
        // SWAGGER / SWAGGER UI
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the Swagger middleware is added to the application pipeline.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the application builder before
        /// Swagger middleware is registered. This can be useful for adding custom middleware or performing
        /// initialization tasks that must run before Swagger is enabled.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSwagger { get; set; }


        /// <summary>
        /// Gets or sets a delegate to invoke after the application uses Swagger middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseSwagger { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke before the application uses Swagger UI middleware.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the application builder before
        /// Swagger UI middleware is registered. This can be useful for adding custom middleware or performing additional
        /// configuration prior to exposing the Swagger UI endpoint.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSwaggerUI { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application uses Swagger UI middleware.
        /// </summary>
        /// <remarks>Use this property to execute custom logic once the Swagger UI middleware is set up. This
        /// can be useful for adding additional middleware or performing post-initialization tasks. The delegate
        /// receives the current <see cref="IApplicationBuilder"/>.</remarks>
        public Action<IApplicationBuilder>? AfterUseSwaggerUI { get; set; }


        // ---------------------------------------------------------
        // HTTP LOGGING
        // ---------------------------------------------------------
        /// <summary>
        /// Gets or sets the action to invoke before the application uses HTTP logging middleware.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the application builder before
        /// HTTP logging middleware is registered. This can be useful for customizing middleware ordering or injecting
        /// additional middleware that should run before logging occurs.</remarks>
        public Action<IApplicationBuilder>? BeforeUseHttpLogging { get; set; }


        /// <summary>
        /// Gets or sets a delegate to execute after the HTTP logging middleware has been registered in the
        /// application pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseHttpLogging { get; set; }


        // ---------------------------------------------------------
        // LOGGING SCOPE
        // ---------------------------------------------------------
        /// <summary>
        /// Gets or sets the action to invoke before the logging scope is defined for the current request pipeline.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the application builder before
        /// a logging scope is established. This can be useful for customizing middleware ordering or injecting
        /// additional middleware that should run prior to logging scope creation.</remarks>
        public Action<IApplicationBuilder>? BeforeLogScopeDefinition { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application has defined its logging scope.
        /// </summary>
        public Action<IApplicationBuilder>? AfterLogScopeDefinition { get; set; }


        // ---------------------------------------------------------
        // ROUTING
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets a delegate to execute before routing is configured in the application pipeline.
        /// </summary>
        /// <remarks>Use this property to specify custom behavior that should occur before routing
        /// middleware is registered. This can be useful for initializing services or performing logging prior to route
        /// matching.</remarks>
        public Action<IApplicationBuilder>? BeforeUseRouting { get; set; }


        /// <summary>
        /// Gets or sets a delegate to invoke after the application has applied routing middleware to the request
        /// pipeline.
        /// </summary>
        /// <remarks>Use this delegate to add custom configuration or middleware that should run
        /// immediately after routing has been set up, such as enabling authorization or custom endpoint selection.
        /// The delegate receives the IApplicationBuilder instance for further pipeline modifications.</remarks>
        public Action<IApplicationBuilder>? AfterUseRouting { get; set; }


        // ---------------------------------------------------------
        // CORS
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets a delegate to invoke before the Cross-Origin Resource Sharing (CORS) middleware is added to
        /// the request pipeline.
        /// </summary>
        /// <remarks>Use this property to configure services or middleware that must be set up before CORS
        /// is enabled in the application pipeline. If no additional configuration is required, this property can be left
        /// null.</remarks>
        public Action<IApplicationBuilder>? BeforeUseCors { get; set; }


        /// <summary>
        /// Gets or sets a delegate to execute after the application uses Cross-Origin Resource Sharing (CORS)
        /// middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseCors { get; set; }


        // ---------------------------------------------------------
        // AUTHENTICATION / AUTHORIZATION
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application uses authentication middleware.
        /// </summary>
        /// <remarks>Use this property to specify custom initialization logic that should occur before
        /// authentication middleware is added to the application pipeline. This can be useful for setting up services or
        /// configurations that must be in place prior to authentication processing.</remarks>
        public Action<IApplicationBuilder>? BeforeUseAuthentication { get; set; }


        /// <summary>
        /// Defines an action to execute after authentication middleware has been applied in the application pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseAuthentication { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke before the engine's post-authentication middleware is added to the
        /// request pipeline.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the application builder before
        /// post-authentication middleware is registered. This can be useful for customizing middleware ordering or
        /// injecting additional middleware that must run prior to post-authentication processing.</remarks>
        public Action<IApplicationBuilder>? BeforeUseEnginePostAuthentication { get; set; }


        /// <summary>
        /// Gets or sets a delegate to execute after the engine has completed authentication middleware configuration.
        /// </summary>
        /// <remarks>Use this property to customize the application pipeline after authentication
        /// middleware has been applied. This can be useful for scenarios where you need to perform additional
        /// configuration or inspection following authentication. The delegate receives the
        /// current IApplicationBuilder instance, allowing for further modification of the request pipeline.</remarks>
        public Action<IApplicationBuilder>? AfterUseEnginePostAuthentication { get; set; }


        // ---------------------------------------------------------
        // REQUEST CONTEXT LOG ENRICHMENT
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application configures request context log enrichment.
        /// </summary>
        /// <remarks>Use this property to specify custom setup logic that should run immediately before
        /// request context log enrichment is enabled. This can be useful for adding services or middleware that depend
        /// on the configured logging pipeline.</remarks>
        public Action<IApplicationBuilder>? BeforeRequestContextLogEnrichment { get; set; }


        /// <summary>
        /// Defines an action to execute after request context has been added to log output.
        /// </summary>
        public Action<IApplicationBuilder>? AfterRequestContextLogEnrichment { get; set; }


        // ---------------------------------------------------------
        // AUTHORIZATION
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before authorization is evaluated in the request pipeline.
        /// </summary>
        /// <remarks>Use this property to specify a custom action that should run before the authorization
        /// middleware processes a request. This can be useful for injecting additional logic or for implementing custom
        /// diagnostics or policies that need to be executed prior to authorization checks.</remarks>
        public Action<IApplicationBuilder>? BeforeUseAuthorization { get; set; }


        /// <summary>
        /// Gets or sets the action to execute after authorization has been configured in the application pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseAuthorization { get; set; }


        // ---------------------------------------------------------
        // ENDPOINTS
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before endpoints are configured in the application pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? BeforeUseEndpoints { get; set; }


        /// <summary>
        /// Gets or sets the action to execute after endpoints have been configured in the application pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseEndpoints { get; set; }


        // ---------------------------------------------------------
        // HANGFIRE
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application uses the Hangfire dashboard middleware.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that performs any necessary configuration
        /// on the <see cref="IApplicationBuilder"/> before the Hangfire dashboard is included in the request pipeline.
        /// This can be useful for customizing middleware ordering or injecting additional middleware that should run
        /// prior to the Hangfire dashboard.</remarks>
        public Action<IApplicationBuilder>? BeforeUseHangfireDashboard { get; set; }


        /// <summary>
        /// Gets or sets a delegate to execute after the application has enabled the Hangfire dashboard middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseHangfireDashboard { get; set; }


        // ---------------------------------------------------------
        // API CATCHALL
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the application's API catch-all middleware is registered.
        /// </summary>
        /// <remarks>Use this property to specify a delegate that configures the <see
        /// cref="IApplicationBuilder"/> before the API catch-all middleware is added to the request pipeline. This can
        /// be useful for customizing middleware ordering or performing additional setup prior to catch-all API request
        /// handling.</remarks>
        public Action<IApplicationBuilder>? BeforeUseApiCatchall { get; set; }


        /// <summary>
        /// Gets or sets a delegate to invoke after the application uses the API catchall middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseApiCatchall { get; set; }


        // ---------------------------------------------------------
        // URL REWRITING
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets a delegate to invoke before the URL rewriting middleware runs in the request pipeline.
        /// </summary>
        /// <remarks>Set this property to customize the request pipeline before URL rewriting occurs. This
        /// can be used to inject custom middleware or logic that needs to run prior to rewriting URLs. The delegate
        /// receives the current IApplicationBuilder instance for further configuration.</remarks>
        public Action<IApplicationBuilder>? BeforeUseRewriter { get; set; }


        /// <summary>
        /// Gets or sets the action to execute after the URL rewriter middleware has been added to the application
        /// pipeline.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseRewriter { get; set; }


        // ---------------------------------------------------------
        // SPA WRAPPER
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets a delegate to invoke before the Single Page Application (SPA) wrapper is applied to the
        /// application request pipeline.
        /// </summary>
        /// <remarks>Set this property to customize the request pipeline before the SPA wrapper is
        /// executed. This can be useful for scenarios such as modifying request handling, injecting additional
        /// middleware, or performing custom logic prior to SPA processing. The delegate receives the current
        /// IApplicationBuilder instance for further configuration.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSpaWrapper { get; set; }


        /// <summary>
        /// Gets or sets the action to execute after the application has applied the Single Page Application (SPA)
        /// wrapper middleware.
        /// </summary>
        public Action<IApplicationBuilder>? AfterUseSpaWrapper { get; set; }


        // ---------------------------------------------------------
        // SPA METHOD FILTER
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets a delegate to invoke before the Single Page Application (SPA) method filter middleware is
        /// registered in the request pipeline.
        /// </summary>
        /// <remarks>Set this property to specify any configuration logic that should run immediately
        /// before the SPA method filter is added, allowing customization of the request pipeline prior to SPA route
        /// handling.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSpaMethodFilter { get; set; }


        /// <summary>
        /// Gets or sets a delegate to invoke after the SPA method filter has been applied to the application builder.
        /// </summary>
        /// <remarks>Use this property to customize the application pipeline immediately after the SPA
        /// method filter is used. This can be useful for scenarios where additional configuration or middleware
        /// registration is required following the application of the SPA method filter.</remarks>
        public Action<IApplicationBuilder>? AfterUseSpaMethodFilter { get; set; }


        // ---------------------------------------------------------
        // SPA CORE
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before the Single Page Application (SPA) middleware is added to the
        /// request pipeline.
        /// </summary>
        /// <remarks>Use this property to perform custom configuration or middleware registration
        /// immediately before SPA middleware is applied. This can be useful for integrating services or middleware
        /// that must execute earlier in the pipeline, such as authentication or logging. The delegate receives the
        /// current IApplicationBuilder instance, allowing for flexible pipeline modifications.</remarks>
        public Action<IApplicationBuilder>? BeforeUseSpa { get; set; }


        /// <summary>
        /// Gets or sets a delegate to invoke after the Single Page Application (SPA) middleware has been applied to the
        /// application pipeline.
        /// </summary>
        /// <remarks>Use this property to perform additional configuration or middleware registration
        /// immediately after SPA middleware is applied. This can be useful for scenarios where you need to inject custom
        /// logic or additional middleware after SPA middleware registration.</remarks>
        public Action<IApplicationBuilder>? AfterUseSpa { get; set; }


        // ---------------------------------------------------------
        // RATE LIMITING
        // ---------------------------------------------------------

        /// <summary>
        /// Gets or sets the action to invoke before client-side rate limiting middleware is added to the application
        /// pipeline.
        /// </summary>
        /// <remarks>Use this property to specify custom initialization or configuration logic that should
        /// occur before client-side rate limiting is enabled. This can be helpful for scenarios where additional
        /// services or middleware need to be configured prior to applying rate limiting constraints.</remarks>
        public Action<IApplicationBuilder>? BeforeUseClientRateLimiting { get; set; }


        /// <summary>
        /// Gets or sets a delegate to invoke after client-side rate limiting has been applied to the application
        /// pipeline.
        /// </summary>
        /// <remarks>Use this property to customize the application pipeline immediately after
        /// client-side rate limiting is configured. This can be useful for scenarios where you need to run custom logic
        /// or middleware that depends on rate limiting being enabled first. The delegate receives the
        /// current IApplicationBuilder instance, allowing for further modifications or additions to the
        /// request processing pipeline.</remarks>
        public Action<IApplicationBuilder>? AfterUseClientRateLimiting { get; set; }


        /// <summary>
        /// Gets or sets the action to perform before IP rate limiting middleware is added to the application
        /// pipeline.
        /// </summary>
        /// <remarks>Use this property to configure logic or middleware that must run prior to IP
        /// rate limiting. This can be useful for scenarios such as logging, custom authentication, or modifying
        /// request properties before rate limiting is applied.</remarks>
        public Action<IApplicationBuilder>? BeforeUseIpRateLimiting { get; set; }


        /// <summary>
        /// Gets or sets the action to invoke after the application applies IP rate limiting middleware to the request
        /// pipeline.
        /// </summary>
        /// <remarks>Use this property to customize the request pipeline immediately after IP rate
        /// limiting middleware is applied. This can be useful for scenarios such as adding custom logging, modifying
        /// request headers, or injecting additional middleware that should run only after IP rate
        /// limiting.</remarks>
        public Action<IApplicationBuilder>? AfterUseIpRateLimiting { get; set; }
    }
}
