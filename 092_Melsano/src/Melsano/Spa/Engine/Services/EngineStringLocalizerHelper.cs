using System.Reflection;
using Microsoft.Extensions.Localization;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// String localizers over the "Resources" folder: the engine's own, and ones the host application can override
/// with resources of the same name in its assembly.
/// </summary>
public class EngineStringLocalizerHelper : IStringLocalizerHelper
{
    private readonly IStringLocalizerFactory factory;
    private readonly ApplicationManager applicationManager;

    public EngineStringLocalizerHelper(IStringLocalizerFactory factory, ApplicationManager applicationManager)
    {
        this.factory = factory;
        this.applicationManager = applicationManager;
    }

    public IStringLocalizer GetStringLocalizer<T>(Assembly? assembly = null)
    {
        assembly ??= typeof(T).Assembly;
        return factory.Create(typeof(T).Name, assembly.GetName().Name!);
    }

    public EngineOverridableStringLocalizer GetOverridableStringLocalizer<T>()
    {
        var appAssembly = applicationManager.AppAssembly;
        var overrides = appAssembly != null && appAssembly != typeof(T).Assembly ? GetStringLocalizer<T>(appAssembly) : null;
        return new EngineOverridableStringLocalizer(overrides, factory.Create(typeof(T)));
    }
}
