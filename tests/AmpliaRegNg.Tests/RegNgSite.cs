using Melsano.Spa.Engine;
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

    public static async Task<(IHost host, EngineStartupException stop)> StartAsync(params string[] settings)
    {
        var host = Melsano.AmpliaRegNg.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true",
            $"--ConnectionStrings:DefaultConnection={Server};Database=regng_host_{Guid.NewGuid():N}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("regng").FullName}",
            "--General:Flavour=ALR_BRAZIL", "--Email:Type=MailKit", "--SMS:Type=EmailDump", "--General:SiteUrl=https://ampliareg.example.com/", "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false",
        }.Concat(settings).ToArray()).Build();
        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        return (host, stop);
    }
}
