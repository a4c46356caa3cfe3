using System.Reflection;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// The product's name (from <see cref="MelsanoSpaOptions.ProductName"/>) and versions: the host application's and the engine's.
/// </summary>
public class EngineSystemInfoProvider : ISystemInfoProvider
{
    private readonly IOptions<MelsanoSpaOptions> spaOptions;
    private readonly ApplicationManager applicationManager;

    public EngineSystemInfoProvider(IOptions<MelsanoSpaOptions> spaOptions, ApplicationManager applicationManager)
    {
        this.spaOptions = spaOptions;
        this.applicationManager = applicationManager;
    }

    public virtual SystemInfo GetSystemInfo() => new SystemInfo
    {
        ProductName = spaOptions.Value.ProductName,
        ProductVersion = getVersion(applicationManager.AppAssembly),
        SpaVersion = getVersion(typeof(EngineSystemInfoProvider).Assembly),
    };

    private static string? getVersion(Assembly? assembly)
    {
        var informational = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        return informational ?? assembly?.GetName().Version?.ToString();
    }
}
