using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace AmpliaRegNg.Tests;

// The site's PostgreSQL schema (its own migrations of the site model) and the anti-fraud PEP list
// import that replaces the stored list, on a fresh database per test.
public class SiteDatabaseTests
{
    static async Task<PostgresDbContext> migratedAsync()
    {
        var cs = $"Host=127.0.0.1;Port=5432;Username=postgres;Database=regng_site_{Guid.NewGuid():N}";
        var db = new PostgresDbContext(new DbContextOptionsBuilder<PostgresDbContext>().UseNpgsql(cs).Options, null);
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
            var conn = (NpgsqlConnection)db.Database.GetDbConnection();
            await conn.OpenAsync();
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

            await repository.ReplaceAllAsync(new[] { ("***112223**", "NEW PERSON") }, default);
            await db.SaveChangesAsync();

            Assert.False(await repository.ExistsAsync("12345678901", "OLD NAME"));
            Assert.True(await repository.ExistsAsync("00111222333", "NEW PERSON"));
            Assert.False(await repository.ExistsAsync("00111222333", "OTHER PERSON"));
        }
        finally { await db.Database.EnsureDeletedAsync(); }
    }
}
