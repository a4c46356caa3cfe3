using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The site's model on PostgreSQL: .ci/run starts one on 127.0.0.1:5432 (user postgres, trust auth);
/// SIGNER_TEST_PG points elsewhere.
/// </summary>
public class SiteDatabaseTests
{
    internal static string PgServer => Environment.GetEnvironmentVariable("SIGNER_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Command Timeout=120";

    internal static PostgresDbContext NewContext(string database)
        => new(new DbContextOptionsBuilder<PostgresDbContext>().UseNpgsql($"{PgServer};Database={database}").Options);

    [Fact]
    public void PostgresMigrationCreatesTheSchema()
    {
        using var db = NewContext("signer_schema");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        Assert.Empty(db.Database.GetPendingMigrations());
        Assert.Equal(0, db.Documents.Count());
    }
}
