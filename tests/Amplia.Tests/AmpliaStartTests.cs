using Npgsql;

namespace Amplia.Tests;

/// <summary>
/// The site starts as its Program builds it, through the engine, on PostgreSQL: the database is
/// created and migrated, then the start stops at the PKI SDK licence, which stays in force.
/// </summary>
public class AmpliaStartTests
{
    [Fact]
    public async Task StartMigratesTheDatabaseThenStopsAtThePkiSdkLicence()
    {
        var (host, database, stop) = await AmpliaSite.StartAsync();
        using var _ = host;
        Assert.Contains("license", stop.Message, StringComparison.OrdinalIgnoreCase);

        await using var connection = new NpgsqlConnection($"{AmpliaSite.Server};Database={database}");
        await connection.OpenAsync();
        await using var count = new NpgsqlCommand("select count(*) from \"__EFMigrationsHistory\"", connection);
        Assert.True((long)(await count.ExecuteScalarAsync())! > 0);
    }
}
