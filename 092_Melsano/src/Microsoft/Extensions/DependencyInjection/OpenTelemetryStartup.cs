/*
 * Configures OpenTelemetry tracing, metrics and logging for the service. Before setting up the
 * builder, it builds a temporary provider from the registrations made so far. That provider
 * supplies system info, the instance location, logging and the telemetry options. The service
 * providing system info and the execution locator must therefore already be registered, or
 * GetRequiredService throws. The OTLP exporter is registered only when options, configuration or a
 * configured endpoint call for it. A tracer named after the service is registered so that its
 * spans match the source being collected.
 */
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Instrumentation.SqlClient;
using OpenTelemetry.Instrumentation.Http;
using Npgsql;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System.Diagnostics;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection;

public static class OpenTelemetryStartup
{
    /// <summary>
    /// Environment variables the OpenTelemetry exporter resolves to an endpoint (including the
    /// per-signal variants). When none of these is set and no endpoint is configured via
    /// <see cref="IConfiguration"/>, the OTLP exporter would silently fall back to
    /// <c>http://localhost:4317</c>, which produces failing export calls on hosts that don't run a collector.
    /// See https://opentelemetry.io/docs/specs/otel/protocol/exporter/#configuration-options.
    /// </summary>
    private static readonly string[] otlpEndpointKeys =
    [
        "OTEL_EXPORTER_OTLP_ENDPOINT",
        "OTEL_EXPORTER_OTLP_TRACES_ENDPOINT",
        "OTEL_EXPORTER_OTLP_METRICS_ENDPOINT",
        "OTEL_EXPORTER_OTLP_LOGS_ENDPOINT",
    ];

    /// <summary>
    /// The temporary provider is a separate container, so any singleton it creates here is a
    /// different instance from the one the application's provider later creates.
    /// </summary>
    public static IServiceCollection AddOpenTelemetryServices(this IServiceCollection services, IConfiguration configuration)
    {
        // Resolves the options runtime to log the effective Open Telemetry configuration. 
        var scope = services.BuildServiceProvider();
        // If no logger factory is registered, logger stays null and every log call below is
        // skipped through the null-conditional operator.
        var logger = scope.GetService<ILoggerFactory>()?.CreateLogger("Melsano.Spa.Engine.OpenTelemetryStartup");
        logger?.LogTrace("Configuring OpenTelemetry services");

        var systemInfoProvider = scope.GetRequiredService<ISystemInfoProvider>();
        var systemInfo = systemInfoProvider.GetSystemInfo();
        // The service name is read through IConfiguration, so an environment variable counts only
        // if environment variables are a configuration source. When it is absent, the product name
        // is used.
        var serviceName = configuration.GetValue<string>("OTEL_SERVICE_NAME") ?? systemInfo.ProductName;

        var executionLocator = scope.GetRequiredService<IExecutionLocator>();
        var instanceId = executionLocator.GetCurrentLocation();

        // Collects the extra trace sources configured by the project in the options runtime, 
        // the Telemetry section of the application configuration and by starup configurator
        var otelOptions = scope.GetService<IOptions<MelsanoSpaOpenTelemetryOptions>>()?.Value ?? new();
        // GetService returns null only if options are not registered at all; the fallback then
        // uses the type's defaults.
        var telemetryConfig = scope.GetService<IOptions<TelemetryConfig>>()?.Value ?? new();
        var faroConfig = scope.GetService<IOptions<FaroConfig>>()?.Value ?? new();
        var allExtraSources = getExtraSources(telemetryConfig, otelOptions);
        // This check avoids building the joined source list when debug logging is off.
        if (logger?.IsEnabled(LogLevel.Debug) == true)
        {
            logger?.LogDebug(
                "OpenTelemetry resource: serviceName={ServiceName}, serviceInstanceId={InstanceId}, serviceVersion={ServiceVersion}. Extra trace sources: [{TraceSources}]",
                serviceName,
                instanceId,
                systemInfo.ProductVersion,
                string.Join(", ", allExtraSources));
        }

        var builder = services.AddOpenTelemetry();

        // UseOtlpExporter covers traces, metrics and logs together, so this one decision controls
        // export for all three.
        if (shouldUseOtlpExporter(configuration, otelOptions, telemetryConfig, faroConfig, logger))
        {
            logger?.LogDebug("Registering OTLP exporter for traces, metrics and logs.");
            builder.UseOtlpExporter();
        }

        builder
            .ConfigureResource(rb => rb.AddService(serviceName, serviceInstanceId: instanceId,
                serviceVersion: systemInfo.ProductVersion, autoGenerateServiceInstanceId: false))
            .WithTracing(tracing =>
            {
                tracing
                    .AddSource(serviceName)
                    .AddSource(allExtraSources)
                    .AddAspNetCoreInstrumentation()
                    .AddSqlClientInstrumentation(opt =>
                    {
                        opt.RecordException = true;
                        // SQL spans are renamed to the command text; a null text yields an empty
                        // name, and a non-SqlCommand keeps its existing name.
                        opt.EnrichWithSqlCommand = (activity, command) =>
                            activity.DisplayName = command is SqlCommand sqlCommand ? sqlCommand.CommandText ?? "" : activity.DisplayName;
                    })
                    .AddNpgsql()
                    .AddHttpClientInstrumentation(opt =>
                    {
                        opt.RecordException = true;
                        // HTTP client spans are named as the method, a space, then the full
                        // request URI, for example "GET " followed by the URI.
                        opt.EnrichWithHttpRequestMessage = (activity, message) =>
                            activity.DisplayName = $"{message.Method} {message.RequestUri}";
                    });
                // The project hook runs after the defaults, so it can add sources or
                // instrumentation on top of them.
                otelOptions.ConfigureTracing?.Invoke(tracing);
            })
            .WithMetrics(metrics =>
            {
                metrics
                    .AddAspNetCoreInstrumentation()
                    .AddHttpClientInstrumentation()
                    .AddSqlClientInstrumentation()
                    .AddRuntimeInstrumentation()
                    .AddMeter("Npgsql");
                otelOptions.ConfigureMetrics?.Invoke(metrics);
            })
            .WithLogging();

        // The tracer is created lazily on first resolution. Its name equals the source added at
        // the top of WithTracing, so spans started through it are collected.
        services.AddSingleton(_ => TracerProvider.Default.GetTracer(serviceName));
        return services;
    }

    /// <summary>Merges the trace sources from the extra configurations into one array.</summary>
    private static string[] getExtraSources(TelemetryConfig telemetryConfig, MelsanoSpaOpenTelemetryOptions otelOptions)
    {
        // A null or empty value yields no sources. Blank pieces are dropped and the rest are
        // trimmed, so "A, ,B" gives ["A","B"].
        var configSources = telemetryConfig.TraceSources is { Length: > 0 } ts
            ? ts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            : [];

        var options = otelOptions.AdditionalTraceSources;

        // The array is sized exactly, with configuration entries first and then options entries.
        // Duplicates are kept: "A,B" plus ["A"] gives ["A","B","A"].
        var sources = new string[configSources.Length + options.Count];
        var index = 0;

        configSources.CopyTo(sources.AsSpan()[index..]);
        index += configSources.Length;

        foreach (var source in options)
        {
            sources[index] = source;
            index++;
        }

        return sources;
    }

    private static bool shouldUseOtlpExporter(IConfiguration configuration, MelsanoSpaOpenTelemetryOptions otelOptions, TelemetryConfig telemetryConfig, FaroConfig faroConfig, ILogger? logger)
    {
        // An endpoint counts if any of the four keys is non-blank in configuration or in the
        // process environment.
        var hasEndpoint = otlpEndpointKeys.Any(key =>
            !string.IsNullOrWhiteSpace(configuration.GetValue<string>(key)) ||
            !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(key)));

        var optionsOptIn = otelOptions.EnableOtlpExporter;
        var configOptIn = telemetryConfig.Otlp?.Enabled;
        // An explicit value in the options wins, then the configuration flag, and only then the
        // presence of an endpoint. For example, with options unset, the flag false and an endpoint
        // set, the result is false. With options true and no endpoint, the result is true and the
        // warning below is logged.
        var enabled = optionsOptIn ?? configOptIn ?? hasEndpoint;
        if (logger?.IsEnabled(LogLevel.Debug) == true)
        {
            logger?.LogDebug(
                "Resolving OTLP exporter state: endpointConfigured={EndpointConfigured}, optionsOverride={OptionsOverride}, configFlag={ConfigFlag}.",
                hasEndpoint, optionsOptIn, configOptIn);

            logger?.LogDebug("OTLP exporter enabled resolved to {Enabled}.", enabled);
        }

        if (!enabled)
        {
            logger?.LogInformation(
                "OpenTelemetry OTLP exporter is disabled; traces, metrics and logs will not be exported via OTLP. " +
                "Enable it by configuring an OTLP endpoint (OTEL_EXPORTER_OTLP_ENDPOINT), setting Telemetry:Otlp:Enabled=true, or MelsanoSpaOpenTelemetryOptions.EnableOtlpExporter=true.");
        }
        else if (!hasEndpoint)
        {
            logger?.LogWarning(
                "OpenTelemetry OTLP exporter is enabled but no OTLP endpoint is configured; the SDK will fall back to http://localhost:4317, " +
                "which produces failing export calls if no collector is listening there.");
        }

        // This check only logs and does not change the returned result.
        if (faroConfig.Enabled && !hasEndpoint)
        {
            logger?.LogInformation(
                "Grafana Faro is enabled but no backend OTLP endpoint is configured. " +
                "Set OTEL_EXPORTER_OTLP_ENDPOINT so backend traces are exported for full-stack correlation with Faro's frontend telemetry.");
        }

        return enabled;
    }
}
