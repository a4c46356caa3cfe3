using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Melsano.Spa.Engine;

// One site host at a time: Hangfire keeps its storage process-wide (JobStorage.Current, read by the static
// BackgroundJob/RecurringJob calls and BaseJob's lock), so a host started in parallel would point it at another
// test's database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Amplia.Tests;

/// <summary>
/// The site as its Program builds it on a new PostgreSQL database, started up to the PKI SDK licence
/// (the database is migrated by then); its services are used behind that stop.
/// </summary>
public static class AmpliaSite
{
    public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres";

    public static async Task<(IHost host, string database, EngineStartupException stop)> StartAsync(params string[] settings)
    {
        var (host, database) = build(settings);
        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        return (host, database, stop);
    }

    /// <summary>
    /// The site started whole, web server included (an in-process test server), on a PKI SDK licence
    /// setting that decodes but is no licence: the start logs that the licence failed to load and goes on,
    /// as the engine does; each use of the PKI SDK then refuses.
    /// </summary>
    public static async Task<IHost> ServeAsync(params string[] settings)
    {
        var (host, _) = build([.. settings, "--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false"], s => s.AddSingleton<IServer, TestServer>());
        await host.StartMelsanoSpaAsync();
        await host.StartAsync();
        return host;
    }

    private static (IHost, string) build(string[] settings, Action<IServiceCollection>? services = null)
    {
        var database = $"amplia_{Guid.NewGuid():N}";
        var host = Melsano.Amplia.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={Server};Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("amplia").FullName}",
            "--Logging:LogLevel:Default=Warning",
            // One host per test: no settings-file watchers (each takes one of the user's few inotify instances).
            "--hostBuilder:reloadConfigOnChange=false",
        }.Concat(settings).ToArray()).ConfigureServices(services ?? (_ => { })).Build();
        return (host, database);
    }
}
