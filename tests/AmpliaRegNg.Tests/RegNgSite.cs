using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The site as its Program builds it (Startup, ServicesStartup) on a new PostgreSQL database, started up
/// to the PKI SDK licence (the database is migrated and Hangfire installed by then); its controllers and
/// services are used from the host's container behind that stop.
/// </summary>
public static class RegNgSite
{
    public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres";

    /// <summary>The site's hosts run one at a time: Hangfire keeps its storage in a process-wide static.</summary>
    public const string Collection = "regng site";

    public static async Task<(IHost host, EngineStartupException stop)> StartAsync(params string[] settings)
    {
        var host = build(settings);
        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        return (host, stop);
    }

    /// <summary>
    /// The site started whole with an in-process test server, on a PKI SDK licence setting that decodes
    /// but is no licence: the engine logs that the licence failed to load and goes on; each use of the
    /// PKI SDK then refuses.
    /// </summary>
    public static async Task<IHost> ServeAsync(params string[] settings)
    {
        var host = build([.. settings, "--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false"], s => s.AddSingleton<IServer, TestServer>());
        await host.StartMelsanoSpaAsync();
        await host.StartAsync();
        return host;
    }

    static IHost build(string[] settings, Action<IServiceCollection>? services = null)
    {
        return Melsano.AmpliaRegNg.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true",
            $"--ConnectionStrings:DefaultConnection={Server};Database=regng_host_{Guid.NewGuid():N}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("regng").FullName}",
            "--General:Flavour=ALR_BRAZIL", "--Oidc:Enabled=false", "--Email:Type=MailKit", "--SMS:Type=EmailDump", "--General:SiteUrl=https://ampliareg.example.com/", "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false",
        }.Concat(settings).ToArray()).ConfigureServices(services ?? (_ => { })).Build();
    }
}
