using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

// Hosts of the site share Hangfire's process-wide storage and log provider: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelreTo.Tests;

/// <summary>
/// The site as its Program builds it on a new PostgreSQL database (Hangfire on the same database),
/// started up to the PKI SDK licence (the database is migrated by then); its services are used
/// behind that stop.
/// </summary>
public static class TelreToSite
{
    public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres";

    public static async Task<(IHost host, string database, EngineStartupException stop)> StartAsync(params string[] settings)
    {
        var (host, database) = build(settings);
        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        return (host, database, stop);
    }

    /// <summary>
    /// The site served whole (an in-process test server) on a PKI SDK licence setting that decodes
    /// but is no licence: the engine logs that the licence failed to load and goes on; each use of
    /// the PKI SDK then refuses.
    /// </summary>
    public static async Task<(IHost host, string database)> ServeAsync(params string[] settings)
    {
        var (host, database) = build(["--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false", .. settings], s => s.AddSingleton<IServer, TestServer>());
        await host.StartMelsanoSpaAsync();
        await host.StartAsync();
        return (host, database);
    }

    public static async Task DropAsync(string database)
    {
        Npgsql.NpgsqlConnection.ClearAllPools();
        await using var connection = new Npgsql.NpgsqlConnection(Server);
        await connection.OpenAsync();
        await using var drop = new Npgsql.NpgsqlCommand($"drop database if exists \"{database}\" with (force)", connection);
        await drop.ExecuteNonQueryAsync();
        // the host's blob folder goes with its database
        var blobs = Path.Combine(Path.GetTempPath(), database);
        if (Directory.Exists(blobs)) Directory.Delete(blobs, true);
    }

    private static (IHost, string) build(string[] settings, Action<IServiceCollection>? services = null)
    {
        var database = $"telreto_{Guid.NewGuid():N}";
        var host = Melsano.TelreTo.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={Server};Database={database}",
            "--General:SiteUrl=https://telreto.example.com/",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), database)).FullName}",
            "--Logging:LogLevel:Default=Warning",
            // One host per test: no settings-file watchers (each takes one of the user's few inotify instances).
            "--hostBuilder:reloadConfigOnChange=false",
        }.Concat(settings).ToArray()).ConfigureServices(services ?? (_ => { })).Build();
        return (host, database);
    }
}
