using Npgsql;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// The site starts as its Program builds it, through the engine, on PostgreSQL: the database is
/// created and migrated (the site's model and Hangfire's tables), then the start stops at the PKI
/// SDK licence, which stays in force.
/// </summary>
public class TelreToStartTests
{
    [Fact]
    public async Task Start_migrates_the_database_then_stops_at_the_pki_sdk_licence()
    {
        var (host, database, stop) = await TelreToSite.StartAsync();
        using var _ = host;
        Assert.Contains("license", stop.Message, StringComparison.OrdinalIgnoreCase);

        await using var connection = new NpgsqlConnection($"{TelreToSite.Server};Database={database}");
        await connection.OpenAsync();
        await using var count = new NpgsqlCommand("select (select count(*) from \"__EFMigrationsHistory\") + (select count(*) from information_schema.tables where table_schema = 'hangfire')", connection);
        Assert.True((long)(await count.ExecuteScalarAsync())! > 1);
        await TelreToSite.DropAsync(database);
    }
}
