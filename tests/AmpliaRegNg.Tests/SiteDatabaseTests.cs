/*
 * Runs against a PostgreSQL server on the local default port. Each test creates a database under a
 * unique name, applies the site's migrations and drops the database in finally, so tests never
 * share data. The tests cover the schema, the full replacement of the PEP list and the
 * de-duplication of e-mail unsubscribe requests.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace AmpliaRegNg.Tests;

// The site's PostgreSQL schema (its own migrations of the site model) and the anti-fraud PEP list
// import that replaces the stored list, the e-mail unsubscribe request, on a fresh database per test.
public class SiteDatabaseTests
{
    static async Task<PostgresDbContext> migratedAsync()
    {
        // The "N" format writes the GUID as 32 hex digits without dashes, which keeps the database
        // name a plain identifier.
        var cs = $"Host=127.0.0.1;Port=5432;Username=postgres;Database=regng_site_{Guid.NewGuid():N}";
        var db = new PostgresDbContext(new DbContextOptionsBuilder<PostgresDbContext>().UseNpgsql(cs).Options, null);
        // MigrateAsync creates the database if it does not exist, then applies every migration.
        await db.Database.MigrateAsync();
        return db;
    }

    [Fact]
    public async Task Migrations_CreateTheSiteSchemaOnPostgreSql()
    {
        await using var db = await migratedAsync();
        try
        {
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
            // The context's own connection is reused. It is opened explicitly because the raw
            // command needs an open connection.
            var conn = (NpgsqlConnection)db.Database.GetDbConnection();
            await conn.OpenAsync();
            // The quoted names match the table names as the migrations created them, in their
            // exact case. A count of 6 means that every table exists.
            await using var cmd = new NpgsqlCommand("select count(*) from information_schema.tables where table_name in ('Orders','Holders','Suspects','OrderSuspects','Peps','Notifications')", conn);
            Assert.Equal(6L, (long)(await cmd.ExecuteScalarAsync())!);
        }
        finally { await db.Database.EnsureDeletedAsync(); }
    }

    [Fact]
    public async Task PepImport_ReplacesTheWholeList()
    {
        await using var db = await migratedAsync();
        try
        {
            var repository = new PepRepository(db, new RT.Comb.PostgreSqlCombProvider(), null);
            db.Peps.Add(new Pep { Id = Guid.NewGuid(), Cpf = "***456789**", Name = "OLD NAME" });
            await db.SaveChangesAsync();

            // The replacement only takes effect once SaveChangesAsync runs below.
            await repository.ReplaceAllAsync(new[] { ("***112223**", "NEW PERSON") }, default);
            await db.SaveChangesAsync();

            // The stored masked CPF keeps the middle six digits. "12345678901" has the same 456789
            // in that position, yet it no longer matches because the old entry was removed.
            Assert.False(await repository.ExistsAsync("12345678901", "OLD NAME"));
            // "00111222333" has 112223 as its middle six digits, which matches the new masked
            // entry.
            Assert.True(await repository.ExistsAsync("00111222333", "NEW PERSON"));
            // The same CPF with another name does not match, so the name is checked as well.
            Assert.False(await repository.ExistsAsync("00111222333", "OTHER PERSON"));
        }
        finally { await db.Database.EnsureDeletedAsync(); }
    }

    /// <summary>
    /// Supplies the real UTC time to the service.
    /// </summary>
    class Clock : ITimeProvider { public DateTimeOffset Now => DateTimeOffset.UtcNow; }

    [Fact]
    public async Task EmailUnsubscribe_StoresOneNormalizedRequestPerAddressAndType()
    {
        await using var db = await migratedAsync();
        try
        {
            var service = new EmailUnsubscribeService(db, new Clock());

            // The first two calls differ only in letter case and count as one request. The third
            // call uses another notification type and adds a second request.
            await service.UnsubscribeAsync("Holder.Name@Example.COM", NotificationTypes.CertificationRenewalAlert);
            await service.UnsubscribeAsync("holder.name@example.com", NotificationTypes.CertificationRenewalAlert);
            await service.UnsubscribeAsync("holder.name@example.com", NotificationTypes.EarlyIssueKey2Alert);

            var requests = await db.EmailUnsubscribeRequests.AsNoTracking().ToListAsync();
            Assert.Equal(2, requests.Count);
            Assert.All(requests, r => Assert.Equal("HOLDER.NAME@EXAMPLE.COM", r.NormalizedEmailAddress));
        }
        finally { await db.Database.EnsureDeletedAsync(); }
    }
}
