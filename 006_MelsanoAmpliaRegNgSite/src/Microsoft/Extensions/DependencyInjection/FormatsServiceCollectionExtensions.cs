using Melsano.AmpliaRegNg.Site.Services.Formats;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Provides methods to register certificate format services into an <see cref="IServiceCollection"/>
    /// </summary>
    public static class FormatsServiceCollectionExtensions
    {
        /// <summary>
        /// Adds certificate format services to an <see cref="IServiceCollection"/> 
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/> to add services to.</param>
        /// <returns>The <see cref="IServiceCollection"/> so that additional calls can be chained.</returns>
        public static IServiceCollection AddCertificateFormatServices(this IServiceCollection services)
        {
            // Each format service is a singleton registered only under its concrete class, so
            // callers must ask for the class itself. One instance is shared by all requests, so
            // none may keep per-request state.
            services.AddSingleton<BrazilCertificateFormatService>();
            services.AddSingleton<ParaguayCertificateFormatService>();
            services.AddSingleton<CaboVerdeCertificateFormatService>();
            services.AddSingleton<SslCertificateFormatService>();
            services.AddSingleton<CertificateFormatServiceProvider>();

            return services;
        }
    }
}
