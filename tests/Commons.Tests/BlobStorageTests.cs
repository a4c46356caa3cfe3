/*
 * Tests the blob storage abstraction against each of its providers: local file system, S3 on moto,
 * Azure on azurite, and Google Cloud Storage on a local server. BlobStorageSetup builds a provider
 * from a flat settings dictionary placed under BlobStorage. Its RoundTripAsync is the shared set
 * of operations every provider must pass. The test classes then add provider-specific cases:
 * segmented uploads, named services, encryption, and data-protection keys kept in blobs. The two
 * moto classes share one fixture through the moto collection, so xUnit runs them one after
 * another.
 */
using System.Security.Cryptography;
using System.Text;
using Azure.Storage.Blobs;
using Melsano.Commons.BlobStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Commons.Tests;

/// <summary>
/// Folder names for the typed storage. Providers store them in lower case, as documents/s.txt shows
/// for Documents.
/// </summary>
public enum TestFolders { Documents, Images }

/// <summary>
/// Blob storage as a site registers it: AddBlobStorage&lt;Folders&gt;().AddAllProviders().Configure(section).
/// </summary>
static class BlobStorageSetup
{
    /// <summary>
    /// Keys gain the BlobStorage: prefix, so nested keys such as External:Type become named-service
    /// sections. The more callback runs before the data-protection check, letting a caller register
    /// its own; otherwise an ephemeral provider keeps keys in memory only. The provider callback
    /// runs after AddAllProviders, and Configure comes last.
    /// </summary>
    public static ServiceProvider Build(Dictionary<string, string?> settings, Action<IServiceCollection>? more = null, Action<IBlobStorageBuilder>? provider = null)
    {
        var section = new ConfigurationBuilder().AddInMemoryCollection(settings.ToDictionary(kv => "BlobStorage:" + kv.Key, kv => kv.Value)).Build().GetSection("BlobStorage");
        var services = new ServiceCollection();
        services.AddLogging();
        more?.Invoke(services);
        if (!services.Any(d => d.ServiceType == typeof(IDataProtectionProvider)))
            services.AddDataProtection().UseEphemeralDataProtectionProvider();
        var builder = services.AddBlobStorage<TestFolders>().AddAllProviders();
        provider?.Invoke(builder);
        builder.Configure(section);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Each call creates a new directory, so no two tests share files.
    /// </summary>
    public static string TempDir() => Directory.CreateTempSubdirectory("blobs").FullName;

    /// <summary>
    /// Put, read back, list, digest and delete: the operations every provider must serve alike.
    /// </summary>
    public static async Task RoundTripAsync(IBlobStorage<TestFolders> storage)
    {
        var content = Encoding.UTF8.GetBytes("hello blobs");
        await storage.PutAsync(TestFolders.Documents, "a/b.txt", content);
        Assert.True(await storage.ExistsAsync(TestFolders.Documents, "a/b.txt"));
        Assert.Equal(content, await storage.GetAsync(TestFolders.Documents, "a/b.txt"));
        // Exactly one blob must be listed, so the folder has to start empty. The listed name keeps
        // the a/ subpath.
        var listed = Assert.Single(await storage.ListFolderAsync(TestFolders.Documents));
        Assert.Equal("a/b.txt", listed.Name);
        Assert.Equal(content.Length, listed.Length);

        var info = await storage.PutAndComputeDigestAsync(TestFolders.Images, "c.bin", content);
        // The returned checksum is the MD5 of the content as lower-case hex.
        Assert.Equal(Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant(), info.Checksum);

        await storage.DeleteAsync(TestFolders.Documents, "a/b.txt");
        Assert.False(await storage.ExistsAsync(TestFolders.Documents, "a/b.txt"));
        // For a missing blob, GetIfExistsAsync returns null instead of throwing.
        Assert.Null(await storage.GetIfExistsAsync(TestFolders.Documents, "a/b.txt"));
    }
}

public class FileSystemBlobStorageTests
{
    [Fact]
    public async Task File_system_provider_serves_the_blob_operations()
    {
        using var sp = BlobStorageSetup.Build(new() { ["Type"] = "FileSystem", ["Path"] = BlobStorageSetup.TempDir() });
        using var scope = sp.CreateScope();
        await BlobStorageSetup.RoundTripAsync(scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>());
    }

    [Fact]
    public async Task Segmented_upload_joins_segments_and_refuses_a_forged_ticket()
    {
        using var sp = BlobStorageSetup.Build(new() { ["Type"] = "FileSystem", ["Path"] = BlobStorageSetup.TempDir() });
        using var scope = sp.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>();

        // Segments are numbered from 0. Each may carry its MD5 for checking or null to skip it.
        // Completion is given the count, here 2, and joins the segments into one blob of bytes 1,
        // 2, 3.
        var ticket = await storage.StartSegmentedUploadAsync(TestFolders.Documents, "big.bin");
        await storage.UploadSegmentAsync(ticket, 0, new MemoryStream(new byte[] { 1, 2 }), MD5.HashData(new byte[] { 1, 2 }));
        await storage.UploadSegmentAsync(ticket, 1, new MemoryStream(new byte[] { 3 }), null);
        await storage.CompleteSegmentedUploadAsync(ticket, 2);

        Assert.Equal(new byte[] { 1, 2, 3 }, await storage.GetAsync(TestFolders.Documents, "big.bin"));
        // After completion, the ticket still resolves to the folder name and blob name.
        Assert.Equal(("Documents", "big.bin"), await storage.GetSegmentedUploadInfoAsync(ticket));
        // Appending one character breaks the ticket, and it is refused as
        // BlobInvalidUploadTicketException.
        await Assert.ThrowsAsync<BlobInvalidUploadTicketException>(() => storage.CompleteSegmentedUploadAsync(ticket + "x", 2));
        await Assert.ThrowsAsync<BlobCorruptedSegmentException>(async () =>
        {
            var second = await storage.StartSegmentedUploadAsync(TestFolders.Documents, "bad.bin");
            // The hash sent is the MD5 of a different byte, so the segment is rejected as
            // corrupted when it is uploaded.
            await storage.UploadSegmentAsync(second, 0, new MemoryStream(new byte[] { 1 }), MD5.HashData(new byte[] { 2 }));
        });
    }

    [Fact]
    public async Task Named_service_uses_its_own_section()
    {
        var externalPath = BlobStorageSetup.TempDir();
        using var sp = BlobStorageSetup.Build(new()
        {
            ["Type"] = "FileSystem", ["Path"] = BlobStorageSetup.TempDir(),
            ["External:Type"] = "FileSystem", ["External:Path"] = externalPath,
        });
        using var scope = sp.CreateScope();
        // External is listed among NamedServices because its section came from the External: keys.
        Assert.Contains("External", sp.GetRequiredService<IOptions<BlobStorageServicesOptions>>().Value.NamedServices);

        var external = scope.ServiceProvider.GetRequiredService<IBlobStorageFactory>().GetBlobStorage("External");
        await external.PutAsync("Reports", "r.txt", new byte[] { 42 });

        // The folder Reports lands on disk as lower-case reports under the named service's own
        // path.
        Assert.True(File.Exists(Path.Combine(externalPath, "reports", "r.txt")));
        // The default service uses a separate directory, so it doesn't see the blob.
        Assert.False(await scope.ServiceProvider.GetRequiredService<IBlobStorage>().ExistsAsync("Reports", "r.txt"));
        // With only file-system services configured, no service requires cleanup.
        Assert.False(scope.ServiceProvider.GetRequiredService<IBlobStorageManager>().AnyServiceRequiresCleanup);
    }

    [Fact]
    public void Data_protection_keys_kept_in_blobs_serve_a_second_instance()
    {
        var settings = new Dictionary<string, string?> { ["Type"] = "FileSystem", ["Path"] = BlobStorageSetup.TempDir() };
        // Keys are persisted to blob storage under a fixed application name, so a later provider
        // with the same settings can read them.
        void withKeysInBlobs(IServiceCollection s) => s.AddDataProtection().SetApplicationName("test").PersistKeysToBlobStorage();

        string protectedText;
        // The first provider is disposed before the second is built, so only the stored key
        // carries over.
        using (var first = BlobStorageSetup.Build(settings, withKeysInBlobs))
            protectedText = first.GetRequiredService<IDataProtectionProvider>().CreateProtector("p").Protect("secret");

        // Exactly one key file exists, in the dataprotectionkeys folder under the storage path.
        Assert.Single(Directory.GetFiles(Path.Combine(settings["Path"]!, "dataprotectionkeys")));
        using var second = BlobStorageSetup.Build(settings, withKeysInBlobs);
        Assert.Equal("secret", second.GetRequiredService<IDataProtectionProvider>().CreateProtector("p").Unprotect(protectedText));
    }
}

[Collection("moto")]
public class AwsS3BlobStorageTests
{
    private readonly MotoFixture moto;
    public AwsS3BlobStorageTests(MotoFixture moto) => this.moto = moto;

    [Fact]
    public async Task S3_provider_serves_the_blob_operations_against_moto()
    {
        // The bucket is created in moto before the provider is built against it.
        await moto.SendAsync(HttpMethod.Put, "/test-bucket", "s3");
        using var sp = BlobStorageSetup.Build(new()
        {
            ["Type"] = "AwsS3", ["BucketName"] = "test-bucket", ["Endpoint"] = moto.Endpoint,
            ["AccessKey"] = "test", ["SecretKey"] = "test",
        });
        using var scope = sp.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>();
        await BlobStorageSetup.RoundTripAsync(storage);

        var ticket = await storage.StartSegmentedUploadAsync(TestFolders.Documents, "multi.bin");
        await storage.UploadSegmentAsync(ticket, 0, new MemoryStream(new byte[] { 7, 8 }), null);
        // A single segment completes with a count of 1.
        await storage.CompleteSegmentedUploadAsync(ticket, 1);
        Assert.Equal(new byte[] { 7, 8 }, await storage.GetAsync(TestFolders.Documents, "multi.bin"));
        // Opening a missing blob for reading throws BlobNotFoundException.
        await Assert.ThrowsAsync<BlobNotFoundException>(() => storage.OpenReadAsync(TestFolders.Documents, "missing"));
    }

    [Fact]
    public async Task S3_blob_info_of_a_missing_blob_is_BlobNotFoundException()
    {
        await moto.SendAsync(HttpMethod.Put, "/info-bucket", "s3");
        using var sp = BlobStorageSetup.Build(new()
        {
            ["Type"] = "AwsS3", ["BucketName"] = "info-bucket", ["Endpoint"] = moto.Endpoint, ["AccessKey"] = "test", ["SecretKey"] = "test",
        });
        using var scope = sp.CreateScope();
        await Assert.ThrowsAsync<BlobNotFoundException>(() => scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>().GetBlobInfoAsync(TestFolders.Documents, "missing"));
    }
}

public class AzureBlobStorageTests
{
    /// <summary>
    /// This account key goes into the connection string together with account name devstoreaccount1
    /// for the local azurite server.
    /// </summary>
    private const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

    [Fact]
    public async Task Azure_provider_serves_the_blob_operations_against_azurite_and_encrypts_on_request()
    {
        var dir = BlobStorageSetup.TempDir();
        // Port 0 lets the server pick a port, and the helper returns the one in use. Blob data
        // goes to a fresh temporary directory.
        var arguments = $"--blobHost 127.0.0.1 --blobPort 0 --location {dir} --skipApiVersionCheck --silent --disableTelemetry";
        var azuriteBlob = LocalServers.FindCommand("azurite-blob");
        // Without a global install (npm install -g azurite), npx fetches the package from the npm registry.
        var (azurite, port) = File.Exists(azuriteBlob)
            ? await LocalServers.StartOnFreePortAsync(azuriteBlob, arguments)
            : await LocalServers.StartOnFreePortAsync("npx", "--yes --package=azurite@3.37.0 azurite-blob " + arguments);
        // Disposing only releases the process handle. The finally block kills the process and its
        // child processes, which also covers the npx-launched case.
        using var _ = azurite;
        try
        {
            var connectionString = $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={AccountKey};BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
            // Two services share one account. The default writes plain blobs to container plain,
            // while Sealed encrypts into container sealed.
            using var sp = BlobStorageSetup.Build(new()
            {
                ["Type"] = "Azure", ["ConnectionString"] = connectionString, ["ContainerName"] = "plain",
                ["Sealed:Type"] = "Azure", ["Sealed:ConnectionString"] = connectionString, ["Sealed:ContainerName"] = "sealed", ["Sealed:EncryptionEnabled"] = "true",
            });
            using var scope = sp.CreateScope();
            await BlobStorageSetup.RoundTripAsync(scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>());

            var sealedStorage = scope.ServiceProvider.GetRequiredService<IBlobStorageFactory>().GetBlobStorage<TestFolders>("Sealed");
            await sealedStorage.PutAsync(TestFolders.Documents, "s.txt", Encoding.UTF8.GetBytes("clear text"));
            Assert.Equal("clear text", Encoding.UTF8.GetString(await sealedStorage.GetAsync(TestFolders.Documents, "s.txt")));
            // Reading the raw blob through BlobContainerClient bypasses the storage layer. The
            // stored text must not contain the clear text, even though GetAsync returned it above.
            var stored = (await new BlobContainerClient(connectionString, "sealed").GetBlobClient("documents/s.txt").DownloadContentAsync()).Value.Content.ToString();
            Assert.DoesNotContain("clear text", stored);
        }
        finally
        {
            azurite.Kill(true);
        }
    }
}

public class GcpBlobStorageTests
{
    [Fact]
    public async Task Gcp_provider_serves_the_blob_operations_against_a_local_storage_server()
    {
        using var server = new GcsServer.GcsServer();
        // A fresh 2048-bit RSA key acts as the service account's private key and is passed in PEM
        // form.
        using var key = RSA.Create(2048);
        using var sp = BlobStorageSetup.Build(new()
        {
            ["Type"] = "Gcp", ["BucketName"] = "test-bucket", ["ProjectId"] = "p", ["PrivateKeyId"] = "k1",
            ["PrivateKey"] = key.ExportPkcs8PrivateKeyPem(), ["ClientEmail"] = "svc@p.iam.gserviceaccount.com",
            ["StorageApiUrl"] = server.Url, ["TokenServerUrl"] = server.Url + "/token",
        }, provider: b => Melsano.Commons.BlobStorage.Gcp.GcpBlobStorageBuilderExtensions.AddGoogleCloudStorage(b));
        using var scope = sp.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IBlobStorage<TestFolders>>();
        await BlobStorageSetup.RoundTripAsync(storage);

        var ticket = await storage.StartSegmentedUploadAsync(TestFolders.Documents, "multi.bin");
        await storage.UploadSegmentAsync(ticket, 0, new MemoryStream(new byte[] { 7, 8 }), null);
        await storage.UploadSegmentAsync(ticket, 1, new MemoryStream(new byte[] { 9 }), null);
        await storage.CompleteSegmentedUploadAsync(ticket, 2);
        // Two segments complete into one blob of bytes 7, 8, 9.
        Assert.Equal(new byte[] { 7, 8, 9 }, await storage.GetAsync(TestFolders.Documents, "multi.bin"));
        await Assert.ThrowsAsync<BlobNotFoundException>(() => storage.OpenReadAsync(TestFolders.Documents, "missing"));
        // Unserved is empty only if the local server could answer every request the provider made.
        Assert.Empty(server.Unserved);
    }
}
