/*
 * SwaggerConfigurationManager collects a list of assemblies with no duplicates.
 * SwaggerConfigurator reads that list when the Swagger generator options are built and pulls in
 * each assembly's XML documentation file from the application base directory. It also names the
 * single API document from the system info and sets the schema id rule.
 */
using System.Reflection;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// The assemblies whose types the API documentation covers (their XML documentation files are included when present).
/// </summary>
public class SwaggerConfigurationManager
{
    private readonly List<Assembly> assemblies = new();

    public IReadOnlyList<Assembly> Assemblies => assemblies;

    public void AddAssemblies(IEnumerable<Type> types)
    {
        foreach (var assembly in types.Select(t => t.Assembly))
        {
            AddAssembly(assembly);
        }
    }

    public void AddAssembly(Assembly assembly)
    {
        // The Contains check keeps each assembly only once, even when many types come from it.
        // Assemblies keep the order in which they were first added.
        if (!assemblies.Contains(assembly))
        {
            assemblies.Add(assembly);
        }
    }
}

/// <summary>
/// One API document named after the product, with schema ids that tell generic models apart.
/// </summary>
public class SwaggerConfigurator : IConfigureOptions<SwaggerGenOptions>
{
    private readonly SwaggerConfigurationManager manager;
    private readonly ISystemInfoProvider systemInfoProvider;

    public SwaggerConfigurator(SwaggerConfigurationManager manager, ISystemInfoProvider systemInfoProvider)
    {
        this.manager = manager;
        this.systemInfoProvider = systemInfoProvider;
    }

    public void Configure(SwaggerGenOptions options)
    {
        var info = systemInfoProvider.GetSystemInfo();
        // Missing product name or version falls back to "API" and "v1".
        options.SwaggerDoc("v1", new OpenApiInfo { Title = info.ProductName ?? "API", Version = info.ProductVersion ?? "v1" });
        // Schema ids come from ToGenericTypeString with <, > and commas replaced by underscores.
        // For example, a string "Foo<Bar>" becomes "Foo_Bar_".
        options.CustomSchemaIds(type => type.ToGenericTypeString().Replace('<', '_').Replace('>', '_').Replace(',', '_'));
        foreach (var assembly in manager.Assemblies)
        {
            // The file is looked up as the assembly name plus ".xml" next to the application.
            // Missing files are skipped without error.
            var xml = Path.Combine(AppContext.BaseDirectory, assembly.GetName().Name + ".xml");
            if (File.Exists(xml))
            {
                options.IncludeXmlComments(xml);
            }
        }
    }
}
