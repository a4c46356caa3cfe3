/*
 * Runs the site's Hangfire jobs by resolving each one from a new DI scope and calling RunAsync
 * with a null cancellation token. It then checks the database, Hangfire's job table and the files
 * the jobs write. Keys, CAs and managed certificates are seeded with the base class helpers. The
 * Database store serves certificate management, and a FileSystem storage named Published writes
 * into a temporary folder so propagated files can be read back. The jobs covered enqueue CRL
 * issues, delete stale or abandoned keys, purge approved deletions, clean up used OTPs and publish
 * CA files.
 */
using Hangfire;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Amplia.Tests;

/// <summary>
/// The Hangfire jobs 044 registers (JobsStartup.AddJobs), run from the site's container as Hangfire runs them.
/// </summary>
public sealed class JobsTests : AmpliaHostTests
{
    /// <summary>
    /// A fresh temporary folder per test instance, which the Published storage writes into.
    /// </summary>
    private readonly string published = Directory.CreateTempSubdirectory("amplia-published").FullName;

    protected override string[] Settings => ["--CertificateManagement:KeyStore=Database", "--BlobStorage:Published:Type=FileSystem", $"--BlobStorage:Published:Path={published}"];

    /// <summary>
    /// Each job is resolved from its own scope, which is disposed after the run.
    /// </summary>
    private async Task runAsync<TJob>(Func<TJob, Task> run) where TJob : notnull
    {
        using var scope = host.Services.CreateScope();
        await run(scope.ServiceProvider.GetRequiredService<TJob>());
    }

    /// <summary>
    /// Each managed certificate gets its own key under a unique name. DateExpires is the only value
    /// the tests vary.
    /// </summary>
    private async Task<ManagedCertificate> managedAsync(DateTimeOffset expires)
    {
        var key = await seedKeyAsync($"mc-{Guid.NewGuid():N}");
        return await addAsync(new ManagedCertificate { Id = Guid.NewGuid(), KeyId = key.Id, DateCreated = DateTimeOffset.Now.AddYears(-1), DateExpires = expires, OrderNumber = "1" });
    }

    [Fact]
    public async Task CrlCheckEnqueuesTheDueCAsCrlIssueWhichStopsAtTheLicence()
    {
        var ca = await seedCAAsync("Issuing");

        await runAsync<CheckCrlsJob>(j => j.RunAsync(JobCancellationToken.Null));

        // The check records a CrlIssueJobExpiresOn on the due CA, and the same value is later
        // passed to the issue job.
        var expiresOn = (await dbAsync(db => db.CAs.SingleAsync())).CrlIssueJobExpiresOn;
        Assert.NotNull(expiresOn);
        await using (var connection = new NpgsqlConnection(host.Services.GetRequiredService<AppDbContext>().Database.GetConnectionString()))
        {
            await connection.OpenAsync();
            // Hangfire's own job table is queried on the site's connection string. Exactly one
            // stored job must mention IssueCrlJob.
            await using var jobs = new NpgsqlCommand("select count(*) from hangfire.job where invocationdata::text like '%IssueCrlJob%'", connection);
            Assert.Equal(1L, await jobs.ExecuteScalarAsync());
        }
        // The CA's certificate as the site keeps it: the CRL issue reads it through the PKI SDK.
        await host.Services.GetRequiredService<Melsano.Amplia.Site.Services.BlobStorage>().PutAsync(BlobStorageFolders.CACertificates, ca.Id, new byte[] { 0x30, 0x00 });
        // The issue job gets the expiry the check recorded. It reads the CA certificate stored
        // just above and stops at the licence.
        await Assert.ThrowsAsync<LicenseException>(() => runAsync<IssueCrlJob>(j => j.RunAsync(ca.Id, expiresOn!.Value, JobCancellationToken.Null)));
    }

    [Fact]
    public async Task StaleManagedCertificatesLoseTheirKeys()
    {
        var expired = await managedAsync(DateTimeOffset.Now.AddDays(-1));
        var valid = await managedAsync(DateTimeOffset.Now.AddDays(1));
        // Its expiry is read from its certificate, which it lacks: it is left for the next run.
        var unknown = await managedAsync(Constants.BogusFutureDate);

        await runAsync<CheckStaleManagedCertificatesJob>(j => j.RunAsync(JobCancellationToken.Null));

        var keys = await dbAsync(db => db.Set<SigningKey>().ToDictionaryAsync(k => k.Id));
        // Only the expired certificate's key is deleted, with reason Expired. The valid key and
        // the one with an unknown expiry keep DateDeleted null.
        Assert.Equal(KeyDeletionReasons.Expired, keys[expired.KeyId].DeletionReason);
        Assert.Null(keys[valid.KeyId].DateDeleted);
        Assert.Null(keys[unknown.KeyId].DateDeleted);
    }

    [Fact]
    public async Task KeyIsPurgedFromItsStoreOnlyOnceDeletedAndApproved()
    {
        var key = await seedKeyAsync("old");
        await dbAsync(async db =>
        {
            var k = await db.Set<SigningKey>().SingleAsync();
            k.DateDeleted = DateTimeOffset.Now;
            k.DeletionReason = KeyDeletionReasons.Expired;
            return await db.SaveChangesAsync();
        });
        // A key that is deleted but has no PurgeApproverId cannot be purged, and the job throws
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => runAsync<PurgeKeyJob>(j => j.RunAsync(key.Id, JobCancellationToken.Null)));

        // Once an approver is recorded, the same job succeeds and sets DatePurged.
        await dbAsync(async db => { (await db.Set<SigningKey>().SingleAsync()).PurgeApproverId = ana.Id; return await db.SaveChangesAsync(); });
        await runAsync<PurgeKeyJob>(j => j.RunAsync(key.Id, JobCancellationToken.Null));

        var purged = await dbAsync(db => db.Set<SigningKey>().SingleAsync());
        Assert.NotNull(purged.DatePurged);
        using var scope = host.Services.CreateScope();
        using var csp = await scope.ServiceProvider.GetRequiredService<Melsano.Amplia.Site.KeyStores.IKeyStoreProvider>().GetKeyStore("Database").ConnectRootAsync();
        // The Database store keeps the sealed private key in the key's parameters, which the purge clears.
        await Assert.ThrowsAnyAsync<Exception>(() => csp.SignHashAsync(purged.GetKeyStoreParameters(), new byte[32], System.Security.Cryptography.HashAlgorithmName.SHA256));
    }

    [Fact]
    public async Task UsedOtpsAreKeptUntilTheirTime()
    {
        // The OTP client must belong to a partition, and each of them carries its own
        // AuthenticationLock.
        var partition = await addAsync(new KeyStorePartition { Id = Guid.NewGuid(), KeyStore = "Database", Name = "p", PinLock = new AuthenticationLock() });
        var client = await addAsync(new OtpClient { Id = Guid.NewGuid(), Name = "c", PartitionId = partition.Id, DateCreated = DateTimeOffset.Now, StepSeconds = 30, CodeSize = 6, DigestAlgorithm = System.Security.Cryptography.HashAlgorithmName.SHA1, Lock = new AuthenticationLock() });
        // One used code's KeepUntil lies a minute in the past and the other's a minute ahead. Only
        // the past one is removed.
        await addAsync(new UsedOtp { OtpClientId = client.Id, Value = "old", KeepUntil = DateTimeOffset.Now.AddMinutes(-1) });
        await addAsync(new UsedOtp { OtpClientId = client.Id, Value = "new", KeepUntil = DateTimeOffset.Now.AddMinutes(1) });

        await runAsync<CleanupUsedOtpsJob>(j => j.RunAsync(JobCancellationToken.Null));

        Assert.Equal("new", (await dbAsync(db => db.Set<UsedOtp>().SingleAsync())).Value);
    }

    [Fact]
    public async Task KeyOfAManagedCertificateIssueThatNeverCompletedIsDeletedWhenItsSessionEnds()
    {
        var abandoned = await seedKeyAsync("abandoned");
        var issued = await managedAsync(DateTimeOffset.Now.AddYears(1));
        await dbAsync(async db =>
        {
            // Both keys get a ManagedCertificateToBeIssuedId. The abandoned key's Id matches no
            // managed certificate, while the other points at the certificate issued with it.
            db.Attach(abandoned).Entity.ManagedCertificateToBeIssuedId = Guid.NewGuid();
            (await db.Set<SigningKey>().FindAsync(issued.KeyId))!.ManagedCertificateToBeIssuedId = issued.Id;
            return await db.SaveChangesAsync();
        });

        // The job runs once per key. Only the key whose issue never produced a managed certificate
        // is deleted, with reason IssueSessionExpiration.
        await runAsync<CleanupIssueSessionJob>(j => j.RunAsync(abandoned.Id, JobCancellationToken.Null));
        await runAsync<CleanupIssueSessionJob>(j => j.RunAsync(issued.KeyId, JobCancellationToken.Null));

        var keys = await dbAsync(db => db.Set<SigningKey>().ToDictionaryAsync(k => k.Id));
        Assert.Equal(KeyDeletionReasons.IssueSessionExpiration, keys[abandoned.Id].DeletionReason);
        Assert.Null(keys[issued.KeyId].DateDeleted);
    }

    [Fact]
    public async Task PartitionIsPurgedWithItsKeysOnlyOnceEachKeyIsDeletedAndApproved()
    {
        Guid partitionId;
        using (var scope = host.Services.CreateScope())
        {
            var partition = await scope.ServiceProvider.GetRequiredService<KeyService>().CreateKeyStorePartitionAsync("Database", subscription.Id, "1234");
            await scope.ServiceProvider.GetRequiredService<EntitiesRepository>().SaveChangesAsync();
            partitionId = partition.Id;
        }
        var key = await seedKeyAsync("in-partition");
        // The seeded key is moved into the new partition, so the partition purge has a key to wait
        // on.
        await dbAsync(async db => { (await db.Set<SigningKey>().FindAsync(key.Id))!.PartitionId = partitionId; return await db.SaveChangesAsync(); });

        // While that key is neither deleted nor approved for purge, the partition purge fails.
        await Assert.ThrowsAnyAsync<Exception>(() => runAsync<PurgeKeyStorePartitionJob>(j => j.RunAsync(partitionId, JobCancellationToken.Null)));
        await dbAsync(async db =>
        {
            var k = (await db.Set<SigningKey>().FindAsync(key.Id))!;
            (k.DateDeleted, k.DeletionReason, k.PurgeApproverId) = (DateTimeOffset.Now, KeyDeletionReasons.Expired, ana.Id);
            return await db.SaveChangesAsync();
        });
        await runAsync<PurgeKeyStorePartitionJob>(j => j.RunAsync(partitionId, JobCancellationToken.Null));

        // A successful purge sets DatePurged on both the partition and its key.
        Assert.NotNull((await dbAsync(db => db.Set<KeyStorePartition>().FindAsync(partitionId).AsTask()))!.DatePurged);
        Assert.NotNull((await dbAsync(db => db.Set<SigningKey>().FindAsync(key.Id).AsTask()))!.DatePurged);
    }

    [Fact]
    public async Task CACertificateAndLatestCrlArePublishedToANamedStorageUnderTheRepositoryName()
    {
        var ca = await seedCAAsync("Issuing");
        var blobs = host.Services.GetRequiredService<Melsano.Amplia.Site.Services.BlobStorage>();
        await blobs.PutAsync(BlobStorageFolders.CACertificates, ca.Id, new byte[] { 0x30, 0x00 });
        // The CRL is stored under the CA's RepositoryName, while the CA certificate is stored
        // under its Id.
        await blobs.PutAsync(BlobStorageFolders.LatestCrls, ca.RepositoryName, new byte[] { 0x30, 0x01, 0x01 });

        // Both jobs target the storage named "Published". Each writes a file named after the
        // repository, ending in .cer or .crl.
        await runAsync<PropagateCACertificateJob>(j => j.RunAsync(ca.Id, "Published", JobCancellationToken.Null));
        await runAsync<PropagateCrlJob>(j => j.RunAsync(ca.RepositoryName, "Published", JobCancellationToken.Null));

        Assert.Equal(new byte[] { 0x30, 0x00 }, File.ReadAllBytes(Path.Combine(published, ca.RepositoryName + ".cer")));
        Assert.Equal(new byte[] { 0x30, 0x01, 0x01 }, File.ReadAllBytes(Path.Combine(published, ca.RepositoryName + ".crl")));
        // A repository name with no stored CRL makes the CRL job fail.
        await Assert.ThrowsAnyAsync<Exception>(() => runAsync<PropagateCrlJob>(j => j.RunAsync("Other", "Published", JobCancellationToken.Null)));
    }
}
