/*
 * Runs the site's background jobs and helpers outside the web host, each on a service collection
 * built for that test. Jobs that touch blobs use file-system blob storage in a new temporary
 * folder, and jobs that touch the database use a PostgreSQL database that is dropped and migrated
 * first. Every job is built with ActivatorUtilities and run once with JobCancellationToken.Null,
 * and its effects are checked afterwards. The checks go through a separate context or through blob
 * storage, so they see what the job saved. The webhook signature test checks the signature format
 * against an HMAC computed directly.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Commands;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.WorkingFiles;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Site jobs and the rules they rest on, through the site's own classes.
/// </summary>
public class SiteJobsTests
{
    /// <summary>The services a blob job takes, on file-system blob storage in a new temporary folder.</summary>
    private static ServiceCollection fileBlobServices(string folder)
    {
        // Each call returns a new collection, so tests that add their own services do not affect
        // one another.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IExecutionLocator, ExecutionLocator>();
        // Data protection keys live only in memory for the provider's lifetime, which is enough
        // for a single test.
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        // The blob root is a new temporary subdirectory whose name starts with the given prefix,
        // so blobs from different tests and runs never share a folder.
        services.AddBlobStorage<BlobStorageFolders>().AddFileSystem().Configure(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["BlobStorage:Type"] = "FileSystem",
            ["BlobStorage:Path"] = Directory.CreateTempSubdirectory(folder).FullName,
        }).Build().GetSection("BlobStorage"));
        return services;
    }

    [Fact]
    public async Task DeleteBlobJobRemovesTheBlobs()
    {
        var services = fileBlobServices("signer-blobs");
        using var sp = services.BuildServiceProvider();
        var storage = sp.GetRequiredService<IBlobStorage<BlobStorageFolders>>();
        await storage.PutAsync(BlobStorageFolders.Telrivik, "a", [1]);
        await storage.PutAsync(BlobStorageFolders.Telrivik, "b", [2]);
        // ActivatorUtilities fills the job's constructor from the provider, so the job does not
        // have to be registered itself.
        var job = ActivatorUtilities.CreateInstance<DeleteBlobJob>(sp);

        await job.RunAsync(BlobStorageFolders.Telrivik, "a", JobCancellationToken.Null);
        // The list overload is given a name that was never stored; the run has to finish without
        // throwing, or the checks below would not be reached.
        await job.RunAsync(BlobStorageFolders.Telrivik, ["b", "never-stored"], JobCancellationToken.Null);

        Assert.False(await storage.ExistsAsync(BlobStorageFolders.Telrivik, "a"));
        Assert.False(await storage.ExistsAsync(BlobStorageFolders.Telrivik, "b"));
    }

    [Fact]
    public async Task WebhookDeliveryCleanupDropsExpiredDeliveriesAndTheBlobsNoOneElseUses()
    {
        // The context named signer_webhook_cleanup is used only for setup and for the final check;
        // the job works through contexts of its own.
        using var db = SiteDatabaseTests.NewContext("signer_webhook_cleanup");
        db.Database.EnsureDeleted();
        // Dropping the database and migrating it gives every run an empty schema at the current
        // migration.
        db.Database.Migrate();
        var services = fileBlobServices("signer-webhooks");
        // Each scope builds its own context on the same database, so the job's deletions are saved
        // there and not in the test's context.
        services.AddScoped<AppDbContext>(_ => SiteDatabaseTests.NewContext("signer_webhook_cleanup"));
        services.AddScoped<WorkingFileProvider>().AddScoped<BlobStorage>().AddScoped<WebhookDeliveryRepository>();
        // With a three-day retention, the deliveries dated ten days ago are expired and the one
        // dated a day ago is kept.
        services.Configure<AppGeneralConfig>(c => c.WebhookDeliveryRetentionDays = 3);
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<WebhookDeliveryRepository>();
        WebhookDelivery delivery(Guid eventId, int daysAgo, string payload, string response) => new()
        {
            Id = Guid.NewGuid(), EventId = eventId, Date = DateTimeOffset.UtcNow.AddDays(-daysAgo), EventDate = DateTimeOffset.UtcNow,
            WebhookUrl = "http://127.0.0.1/hook", EventType = WebhookTypes.DocumentConcluded, Status = WebhookDeliveryStatus.Failed,
            Origin = WebhookDeliveryOrigins.Event, PayloadBlobName = payload, ResponseBlobName = response,
        };
        // The old and kept deliveries share one event and the payload blob p. The alone delivery
        // has its own event, payload q and no response blob.
        var shared = Guid.NewGuid();
        var old = delivery(shared, 10, "p", "r1");
        var kept = delivery(shared, 1, "p", "r2");
        var alone = delivery(Guid.NewGuid(), 10, "q", null);
        // Each blob is stored once, with the first delivery that lists it, so p is written only
        // for old even though kept refers to it as well.
        foreach (var (d, blobs) in new[] { (old, new[] { "p", "r1" }), (kept, new[] { "r2" }), (alone, new[] { "q" }) })
        {
            await repository.AddAsync(d);
            foreach (var blob in blobs) await repository.PutContentAsync(blob, "x");
        }

        // The repository the test used is passed in directly, so the job works on the same
        // instance and scope.
        await ActivatorUtilities.CreateInstance<WebhookDeliveryCleanupJob>(scope.ServiceProvider, repository).RunAsync(JobCancellationToken.Null);

        // Only kept is left. Its payload p survives because kept still refers to it, while r1 and
        // q, used by no remaining delivery, are removed.
        Assert.Equal([kept.Id], db.WebhookDeliveries.Select(d => d.Id).ToList());
        Assert.NotNull(await repository.GetContentAsync("p"));
        Assert.NotNull(await repository.GetContentAsync("r2"));
        Assert.Null(await repository.GetContentAsync("r1"));
        Assert.Null(await repository.GetContentAsync("q"));
    }

    [Fact]
    public void WebhookSignatureSignsTimestampAndPayload()
    {
        // A fixed instant, so the timestamp in the signature is known: 1700000000 seconds since
        // the Unix epoch.
        var at = DateTimeOffset.FromUnixTimeSeconds(1700000000);
        // The expected value is HMAC-SHA256 keyed with the whole secret string and computed over
        // the timestamp, a dot and the payload, written as lowercase hex.
        var expected = Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(
            "whsec_k"u8.ToArray(), "1700000000.{\"a\":1}"u8.ToArray())).ToLowerInvariant();

        // The header joins the timestamp as t= and the hex digest as v1=, separated by a comma.
        Assert.Equal("t=1700000000,v1=" + expected, WebhookSignature.Compute("whsec_k", "{\"a\":1}", at));
        Assert.StartsWith(WebhookSignature.SecretPrefix, WebhookSignature.GenerateSecret());
    }

    [Fact]
    public async Task EncryptDataProtectionKeysCommandEncryptsStoredMasterKeysWithTheGeneralKey()
    {
        using var db = SiteDatabaseTests.NewContext("signer_dpkeys");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        // A random 32-byte key, written in hex, serves as the general encryption key that both
        // layers of key encryption read.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["General:EncryptionKey"] = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)),
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddScoped<AppDbContext>(_ => SiteDatabaseTests.NewContext("signer_dpkeys"));
        // As the site starts: the engine's key encryption from General (AddMelsanoSpa), then the site's own.
        services.AddSingleton<Melsano.Spa.Engine.Services.ISymmetricEncryptor, Melsano.Spa.Engine.Services.SymmetricEncryptor>();
        Melsano.Spa.Engine.DataProtection.CustomDataProtectionBuilderExtensions.ProtectKeysWithEncryptionKey(services.AddDataProtection(), config["General:EncryptionKey"]);
        // The site's data protection setup is added after the engine's key encryption, in the same
        // order as at startup.
        services.AddCustomDataProtection(config);
        services.AddSingleton<Melsano.Signer.Site.Services.ISymmetricEncryptor, Melsano.Signer.Site.Services.SymmetricEncryptor>();
        services.Configure<Melsano.Spa.Engine.Configuration.GeneralConfig>(config.GetSection("General"));
        using var sp = services.BuildServiceProvider();
        // A key saved before encryption existed, with its master key value in plain XML, for the
        // command to convert.
        db.DataProtectionKeys.Add(new DataProtectionKey { FriendlyName = "plain", Xml = "<key><descriptor><masterKey><value>c2VjcmV0</value></masterKey></descriptor></key>" });
        await db.SaveChangesAsync();
        // Console input is swapped for a single y line for the command to read, so it runs without
        // waiting on a person.
        Console.SetIn(new StringReader("y\n"));

        using (var scope = sp.CreateScope())
            await ActivatorUtilities.CreateInstance<EncryptDataProtectionKeysCommand>(scope.ServiceProvider).RunAsync([]);

        // A fresh context reads what the command saved rather than the copy tracked by the setup
        // context.
        using var check = SiteDatabaseTests.NewContext("signer_dpkeys");
        var stored = XDocument.Parse(check.DataProtectionKeys.Single(k => k.FriendlyName == "plain").Xml);
        Assert.Empty(stored.Descendants("masterKey"));
        var secret = stored.Descendants().Single(e => e.Name.LocalName == "encryptedSecret");
        // The encrypted element is decrypted with the engine's XmlEncryptor, and its value has to
        // equal the original master key value. This shows the command encrypted it with the
        // general key.
        Assert.Equal("c2VjcmV0", new Melsano.Spa.Engine.DataProtection.XmlEncryptor(sp).Decrypt(secret.Elements().Single()).Value);
        // Keys the site's data protection makes itself are stored encrypted the same way, and read back.
        var protector = sp.GetRequiredService<IDataProtectionProvider>().CreateProtector("test");
        // The round trip makes the provider create a key of its own and store it in the database.
        Assert.Equal("x", protector.Unprotect(protector.Protect("x")));
        // That new key is the only one not named plain, and its XML has to carry an
        // encryptedSecret element as well.
        Assert.Contains("encryptedSecret", check.DataProtectionKeys.AsNoTracking().Single(k => k.FriendlyName != "plain").Xml);
        Assert.NotNull(sp.GetService<EncryptedDataProtection>());
    }

    [Fact]
    public async Task CloudSignatureSessionCleanupDropsExpiredSessionsAndTheirBlobs()
    {
        using var db = SiteDatabaseTests.NewContext("signer_cloud_sessions");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var services = fileBlobServices("signer-cloud-sessions");
        services.AddScoped<AppDbContext>(_ => SiteDatabaseTests.NewContext("signer_cloud_sessions"));
        services.AddScoped<CloudSignatureSessionBlobRepository>();
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();
        var storage = sp.GetRequiredService<IBlobStorage<BlobStorageFolders>>();
        // The sessions need an owning subscription; it is saved together with them.
        var sub = new Subscription { Name = "Org" };
        db.Add(sub);
        CloudSignatureSessionBlob session(int minutes) => new() { Id = Guid.NewGuid(), SubscriptionId = sub.Id, ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(minutes) };
        // One session expired a minute ago and one expires in thirty minutes, so only the first is
        // past its expiry when the job runs.
        var expired = session(-1);
        var live = session(30);
        db.AddRange(expired, live);
        db.SaveChanges();
        // Each session's blob is stored under the session's id in the cloud signature sessions
        // folder, the name the job uses to find it.
        foreach (var s in new[] { expired, live }) await storage.PutAsync(BlobStorageFolders.CloudSignatureSessions, s.Id.ToString(), [1]);

        await ActivatorUtilities.CreateInstance<CloudSignatureSessionCleanupJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        // The expired session row and its blob are gone, while the live session keeps both.
        Assert.Equal([live.Id], db.CloudSignatureSessionBlobs.AsNoTracking().Select(b => b.Id).ToList());
        Assert.False(await storage.ExistsAsync(BlobStorageFolders.CloudSignatureSessions, expired.Id.ToString()));
        Assert.True(await storage.ExistsAsync(BlobStorageFolders.CloudSignatureSessions, live.Id.ToString()));
    }

    [Fact]
    public async Task PaymentGatewayOperationCleanupDeletesOperationsPastTheRetention()
    {
        using var db = SiteDatabaseTests.NewContext("signer_gateway_operations");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        PaymentGatewayOperation operation(int daysAgo) => new()
        {
            Id = Guid.NewGuid(), Date = DateTimeOffset.UtcNow.AddDays(-daysAgo), Gateway = PaymentGatewayTypes.Iugu,
            Type = PaymentGatewayOperationTypes.InvoiceCreation, Status = PaymentGatewayOperationStatus.Succeeded,
        };
        // Dated forty and five days ago; with the thirty-day retention configured below, only the
        // first is past it.
        var old = operation(40);
        var recent = operation(5);
        db.AddRange(old, recent);
        db.SaveChanges();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddLocalization();
        services.AddSingleton<IExecutionLocator, ExecutionLocator>();
        services.AddScoped<AppDbContext>(_ => SiteDatabaseTests.NewContext("signer_gateway_operations"));
        services.AddScoped<Melsano.Signer.Site.Business.ExceptionBuilder>().AddScoped<PaymentGatewayOperationRepository>();
        services.Configure<PaymentGatewayConfig>(c => c.OperationHistoryRetentionDays = 30);
        // No payment gateway settings descriptors are registered for this test.
        services.AddSingleton(new Melsano.Signer.Site.Services.Payments.Settings.PaymentGatewaySettingsDescriptors([]));
        services.AddSingleton<Melsano.Signer.Site.Services.Payments.Settings.IPaymentGatewaySettingsProvider, Melsano.Signer.Site.Services.Payments.Settings.PaymentGatewaySettingsProvider>();
        services.AddSingleton<Melsano.Signer.Site.Services.ITimeService, Melsano.Signer.Site.Services.TimeService>();
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();

        await ActivatorUtilities.CreateInstance<PaymentGatewayOperationCleanupJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        // Only the operation inside the retention window is left.
        Assert.Equal([recent.Id], db.PaymentGatewayOperations.AsNoTracking().Select(o => o.Id).ToList());
    }
}
