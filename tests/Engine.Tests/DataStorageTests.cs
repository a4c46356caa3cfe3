/*
 * Tests how DatabaseManager chooses and initializes the database provider. build registers SqlDb
 * for SQL Server and PgDb for PostgreSQL as subtypes of TestDb, lets the manager configure the
 * services, and returns both. Resolving TestDb shows which provider was chosen. Initialization is
 * run against a real PostgreSQL server, by default the one at pgServer, on a throwaway database
 * that is always dropped afterwards.
 */
using Melsano.Spa.Engine.DataStorage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace Engine.Tests;

public class DataStorageTests
{
    /// <summary>
    /// The manager works with TestDb, and each provider registration supplies the concrete subtype
    /// that TestDb resolves to.
    /// </summary>
    public class TestDb : DbContext
    {
        public TestDb(DbContextOptions options) : base(options) { }
    }

    public class SqlDb : TestDb
    {
        public SqlDb(DbContextOptions<SqlDb> options) : base(options) { }
    }

    public class PgDb : TestDb
    {
        public PgDb(DbContextOptions<PgDb> options) : base(options) { }
    }

    /// <summary>PostgreSQL the tests use: .ci/run starts one on 127.0.0.1:5432 (user postgres, trust auth).</summary>
    private static string pgServer => Environment.GetEnvironmentVariable("ENGINE_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres";

    /// <summary>
    /// The data storage builder is created only for what its calls register on the manager; the
    /// instance itself is not kept. ConfigureServices then adds the registrations for the chosen
    /// provider.
    /// </summary>
    private static (DatabaseManager<TestDb> manager, ServiceProvider provider) build(Dictionary<string, string?> settings)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var manager = new DatabaseManager<TestDb>(configuration);
        new DataStorageBuilder<TestDb>(manager, configuration)
            .AddSqlServer<SqlDb>()
            .AddPostgres<PgDb>();
        var services = new ServiceCollection().AddLogging();
        manager.ConfigureServices(services);
        return (manager, services.BuildServiceProvider());
    }

    [Fact]
    public void ProviderChoice_FollowsGeneralDatabaseProvider_ElseDefault()
    {
        // General:DatabaseProvider alone picks PostgreSQL.
        var (_, pg) = build(new() { ["General:DatabaseProvider"] = "PostgreSQL", ["ConnectionStrings:DefaultConnection"] = pgServer });
        using (var scope = pg.CreateScope())
        {
            Assert.IsType<PgDb>(scope.ServiceProvider.GetRequiredService<TestDb>());
        }

        // Without DatabaseProvider, the provider name "Npgsql" stored beside the connection string
        // also picks PostgreSQL.
        var (_, byName) = build(new() { ["ConnectionStrings:DefaultConnection"] = pgServer, ["ConnectionStrings:DefaultConnection_ProviderName"] = "Npgsql" });
        using (var scope = byName.CreateScope())
        {
            Assert.IsType<PgDb>(scope.ServiceProvider.GetRequiredService<TestDb>());
        }

        // With neither setting, the choice falls back to SQL Server; resolving the context here
        // does not open the connection.
        var (_, sql) = build(new() { ["ConnectionStrings:DefaultConnection"] = "Server=127.0.0.1;Database=x" });
        using (var scope = sql.CreateScope())
        {
            Assert.IsType<SqlDb>(scope.ServiceProvider.GetRequiredService<TestDb>());
        }
    }

    [Fact]
    public void Initialize_OnPostgres_CreatesDatabaseAndHangfireSchema()
    {
        // A fresh name for each run keeps concurrent or repeated runs from sharing a database.
        var dbName = "engine_test_" + Guid.NewGuid().ToString("N");
        var (manager, provider) = build(new()
        {
            ["General:DatabaseProvider"] = "Postgres",
            ["General:AutoUpdateDatabase"] = "true",
            ["ConnectionStrings:DefaultConnection"] = $"{pgServer};Database={dbName}",
        });
        try
        {
            using (var scope = provider.CreateScope())
            {
                // With AutoUpdateDatabase on, Initialize creates the database, and the query below
                // checks that the Hangfire schema now includes its job table.
                manager.Initialize(scope.ServiceProvider);
            }
            using var conn = new NpgsqlConnection($"{pgServer};Database={dbName}");
            conn.Open();
            using var cmd = new NpgsqlCommand("select count(*) from information_schema.tables where table_schema = 'hangfire' and table_name = 'job'", conn);
            Assert.Equal(1L, (long)cmd.ExecuteScalar()!);
        }
        finally
        {
            // Clearing the pools closes the pooled connections to the test database before the
            // drop. WITH (FORCE) ends any other sessions still attached to it.
            NpgsqlConnection.ClearAllPools();
            using var admin = new NpgsqlConnection($"{pgServer};Database=postgres");
            admin.Open();
            using var drop = new NpgsqlCommand($"drop database if exists {dbName} with (force)", admin);
            drop.ExecuteNonQuery();
        }
    }
}
