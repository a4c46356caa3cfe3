/*
 * Registers the provider as a singleton, so the application shares a single formatter cache.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Amplia.Site.CertificateFormatting;

public static class CertificateFormattingStartup
{
    public static IServiceCollection AddCertificateFormatting(this IServiceCollection services)
    {
        services.AddSingleton<ICertificateFormatterProvider, CertificateFormatterProvider>();
        return services;
    }
}
