/*
 * Loads the seal certificate and its protected key from the settings database into options. The
 * options system calls the synchronous Configure, which runs the async load and blocks until it
 * ends. A service scope is opened only for that load.
 */
using Microsoft.Extensions.Options;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class SealCertificateConfig
{
    public byte[] Certificate { get; set; }
    public byte[] ProtectedKey { get; set; }
}

/// <summary>
/// Configures the seal certificate setup, loading data from the settings database.
/// </summary>
public class SealCertificateConfigurator : IConfigureOptions<SealCertificateConfig>
{
    private readonly IServiceProvider serviceProvider;

    public SealCertificateConfigurator(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The caller's thread waits for the load. GetAwaiter().GetResult rethrows any repository
    /// exception directly instead of wrapping it.
    /// </summary>
    public void Configure(SealCertificateConfig options)
    {
        Task.Run(() => ConfigureAsync(options)).GetAwaiter().GetResult();
    }

    private async Task ConfigureAsync(SealCertificateConfig options)
    {
        // The scope and the repository resolved from it are disposed when ConfigureAsync returns.
        using var scope = serviceProvider.CreateScope();

        var settingRepository = scope.ServiceProvider.GetRequiredService<SettingRepository>();
        // A null result keeps the value the options already held, and the same holds for the
        // protected key below.
        options.Certificate = await settingRepository.GetBinaryAsync("SEAL_CERT") ?? options.Certificate;
        options.ProtectedKey = await settingRepository.GetBinaryAsync("SEAL_CERT_PROTECTED_KEY") ?? options.ProtectedKey;
    }
}
