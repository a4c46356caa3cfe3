using AspNetCoreRateLimit;
using Melsano.Commons.BlobStorage;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Static files (other than the SPA's) may be cached by browsers for an hour.
/// </summary>
public class StaticFileConfigurator : IConfigureOptions<StaticFileOptions>
{
    public void Configure(StaticFileOptions options)
    {
        options.OnPrepareResponse = context => context.Context.Response.Headers.CacheControl = "public, max-age=3600";
    }
}

/// <summary>
/// The named blob storage services are those configured under BlobStorage:Services, unless listed explicitly.
/// </summary>
public class SpaBlobStorageServicesConfigurator : IConfigureOptions<BlobStorageServicesOptions>
{
    private readonly IConfiguration configuration;

    public SpaBlobStorageServicesConfigurator(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public void Configure(BlobStorageServicesOptions options)
    {
        if (options.NamedServices.Count == 0)
        {
            options.NamedServices.AddRange(configuration.GetSection("BlobStorage:Services").GetChildren().Select(s => s.Key));
        }
    }
}

/// <summary>
/// Telemetry carries the client's address (the first X-Forwarded-For entry when behind a proxy).
/// </summary>
public class CustomIpTelemetryInitializer : ITelemetryInitializer
{
    private readonly IHttpContextAccessor httpContextAccessor;

    public CustomIpTelemetryInitializer(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor;
    }

    public void Initialize(ITelemetry telemetry)
    {
        var context = httpContextAccessor.HttpContext;
        if (context == null)
        {
            return;
        }
        var forwarded = context.Request.Headers["X-Forwarded-For"].ToString();
        var ip = !string.IsNullOrEmpty(forwarded) ? forwarded.Split(',')[0].Trim() : context.Connection.RemoteIpAddress?.ToString();
        if (!string.IsNullOrEmpty(ip))
        {
            telemetry.Context.Location.Ip = ip;
        }
    }
}

/// <summary>
/// Drops the blob storage calls that fail as expected (404 on existence checks, 409 on creating what exists).
/// </summary>
public class BlobStorageDependencyNoiseFilter : ITelemetryProcessor
{
    private readonly ITelemetryProcessor next;

    public BlobStorageDependencyNoiseFilter(ITelemetryProcessor next)
    {
        this.next = next;
    }

    public void Process(ITelemetry item)
    {
        if (item is DependencyTelemetry dependency
            && dependency.Type != null && dependency.Type.Contains("blob", StringComparison.OrdinalIgnoreCase)
            && (dependency.ResultCode == "404" || dependency.ResultCode == "409"))
        {
            return;
        }
        next.Process(item);
    }
}
