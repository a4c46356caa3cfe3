using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Npgsql;

namespace Psc.Tests;

/// <summary>
/// The site starts as its Program builds it, through the engine, on PostgreSQL: the database is
/// created and migrated, then the start stops at the PKI SDK licence, which stays in force.
/// </summary>
public class PscStartTests
{
    [Fact]
    public async Task StartMigratesTheDatabaseThenStopsAtThePkiSdkLicence()
    {
        var server = $"Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PSC_TEST_PGPORT") ?? "5432"};Username=postgres";
        var database = $"psc_start_{Guid.NewGuid():N}";
        using var host = Melsano.Psc.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={server};Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("psc").FullName}",
            "--Logging:LogLevel:Default=Warning",
        }).Build();

        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        Assert.Contains("license", stop.Message, StringComparison.OrdinalIgnoreCase);

        await using var connection = new NpgsqlConnection($"{server};Database={database}");
        await connection.OpenAsync();
        await using var count = new NpgsqlCommand("select count(*) from \"__EFMigrationsHistory\"", connection);
        Assert.True((long)(await count.ExecuteScalarAsync())! > 0);
    }
}
