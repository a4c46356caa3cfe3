/*
 * Tests the database provider on PostgreSQL with soft delete on and a retention period of zero
 * days. Deleted blobs stay as marked rows until cleanup purges them. The manager must initialize
 * its services before storage is used, which migrates a fresh database named per run.
 */
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Commons.Tests;

/// <summary>
/// Needs PostgreSQL on 127.0.0.1:5432 (user postgres, no password), as .ci/run starts it; COMMONS_TEST_PG names
/// another server. Each run migrates a database of its own.
/// </summary>
public class DatabaseBlobStorageTests
{
    private static readonly string server = Environment.GetEnvironmentVariable("COMMONS_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres";

    [Fact]
    public async Task Database_provider_on_postgres_serves_the_blob_operations_and_purges_soft_deleted_blobs()
    {
        // The Guid in N format, with no hyphens, gives each run a new database name, so runs never
        // see each other's rows.
        var connectionString = $"{server};Database=commons_blobs_{Guid.NewGuid():N}";
        using var sp = BlobStorageSetup.Build(new()
        {
            ["Type"] = "Database", ["Provider"] = "Postgres", ["ConnectionString"] = connectionString,
            ["SoftDeleteEnabled"] = "true", ["RetentionPeriodDays"] = "0",
        }, services => services.AddBlobStorage<TestFolders>().AddDatabase());
        using var scope = sp.CreateScope();
        var manager = scope.ServiceProvider.GetRequiredService<IBlobStorageManager>();
        await manager.InitializeAllServicesAsync();
        // Soft delete makes this service require cleanup, unlike the file-system services.
        Assert.True(manager.AnyServiceRequiresCleanup);

        var storage = scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>();
        await BlobStorageSetup.RoundTripAsync(storage);
        // a/b.txt was deleted by RoundTripAsync; writing it again must serve the new content.
        await storage.PutAsync(TestFolders.Documents, "a/b.txt", new byte[] { 9 });
        Assert.Equal(new byte[] { 9 }, await storage.GetAsync(TestFolders.Documents, "a/b.txt"));

        var ticket = await storage.StartSegmentedUploadAsync(TestFolders.Images, "s.bin");
        // Segments arrive out of order, 1 before 0, and completion still joins them by index into
        // 1, 2.
        await storage.UploadSegmentAsync(ticket, 1, new MemoryStream(new byte[] { 2 }), null);
        await storage.UploadSegmentAsync(ticket, 0, new MemoryStream(new byte[] { 1 }), null);
        await storage.CompleteSegmentedUploadAsync(ticket, 2);
        Assert.Equal(new byte[] { 1, 2 }, await storage.GetAsync(TestFolders.Images, "s.bin"));

        await using var db = new NpgsqlConnection(connectionString);
        await db.OpenAsync();
        async Task<long> countDeletedAsync() => (long)(await new NpgsqlCommand("SELECT count(*) FROM \"BlobStorage\".\"Records\" WHERE \"DateDeletedUtc\" IS NOT NULL", db).ExecuteScalarAsync())!;
        // Exactly one row is marked deleted, the delete from RoundTripAsync. Writing the same name
        // again leaves that row marked.
        Assert.Equal(1, await countDeletedAsync());
        // With zero retention days, cleanup purges every marked row at once.
        await manager.CleanupAllServicesAsync(CancellationToken.None);
        Assert.Equal(0, await countDeletedAsync());
    }
}
