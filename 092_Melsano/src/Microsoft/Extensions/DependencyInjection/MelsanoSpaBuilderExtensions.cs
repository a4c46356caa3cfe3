using Melsano.Spa.Engine;

namespace Microsoft.Extensions.DependencyInjection;

public static class MelsanoSpaBuilderExtensions
{
    /// <summary>
    /// Adds an initializer, run at the application's start after the database, blob storages and PKI SDK are set up.
    /// </summary>
    public static IMelsanoSpaBuilder AddInitializer<TInitializer>(this IMelsanoSpaBuilder builder) where TInitializer : class, IApplicationInitializer
    {
        builder.Services.AddTransient<IApplicationInitializer, TInitializer>();
        return builder;
    }
}
