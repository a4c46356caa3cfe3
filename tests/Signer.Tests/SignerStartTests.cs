using Hangfire;
using Hangfire.Storage;
using Npgsql;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The site starts as its Program builds it, through the engine, on PostgreSQL: the database is created and
/// migrated from the site's PostgreSQL migrations and its recurring jobs are recorded, then the site's start
/// stops at the PKI SDK licence, which stays in force.
/// </summary>
[Collection(SignerSite.Collection)]
public class SignerStartTests
{
    [Fact]
    public async Task StartMigratesTheDatabaseThenStopsAtThePkiSdkLicence()
    {
        var (host, database, stop) = await SignerSite.StartAsync("--General:ProcessBackgroundJobs=true");
        try
        {
            Assert.Equal("The PKI SDK license was not configured or is invalid", stop.Message);

            await using var connection = new NpgsqlConnection($"{SignerSite.Server};Database={database}");
            await connection.OpenAsync();
            await using var count = new NpgsqlCommand("select count(*) from \"__EFMigrationsHistory\"", connection);
            Assert.True((long)(await count.ExecuteScalarAsync())! >= 4);
            var recurring = JobStorage.Current.GetConnection().GetRecurringJobs().Select(j => j.Id).ToList();
            Assert.Contains("ScheduleReminders", recurring);
        }
        finally
        {
            await SignerSite.StopAsync(host);
        }
    }
}
