using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Melsano.Spa.Engine;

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
        var database = $"amplia_{Guid.NewGuid():N}";
        var host = Melsano.Amplia.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={Server};Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("amplia").FullName}",
            "--Logging:LogLevel:Default=Warning",
        }.Concat(settings).ToArray()).Build();
        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        return (host, database, stop);
    }
}
