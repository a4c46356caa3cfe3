using Microsoft.Extensions.DependencyInjection;

namespace Melsano.PgccService
{
    /// <summary>Provides operations to configure PGCC</summary>
    public interface IPgccServiceBuilder
    {
        /// <summary>Gets services</summary>
        IServiceCollection Services { get; }

        /// <summary>Gets PGCC provider manager</summary>
        PgccServiceProviderManager ProviderManager { get; }
    }
}
