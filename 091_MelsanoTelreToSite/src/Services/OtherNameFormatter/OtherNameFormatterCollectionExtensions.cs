/*
 * Registers the formatter for its certificate other-name type and the provider that selects
 * formatters by type id, both as singletons.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.TelreTo.Site.Services.OtherNameFormatter;

public static class OtherNameFormatterCollectionExtensions
{
    public static IServiceCollection AddOtherNameFormatters(this IServiceCollection services)
    {
        services.AddSingleton<IOtherNameFormatter, RibOtherNameFormatter>();
        services.AddSingleton<OtherNameFormatterProvider>();

        return services;
    }
}
