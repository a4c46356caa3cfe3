/*
 * Sets up a site host with a Dinamo store named "Hsm" beside the default Database store, backed by
 * a module this class creates at an address of its own. Commands go through the CommandManager
 * from the host's services, and the test checks the exit code and the CSV the command writes.
 * Partitions are made and saved in a scope that is disposed before any command runs, so the
 * command reads them from the database rather than from that scope's tracked entities.
 */
using Dinamo.Hsm;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.KeyStores.Dinamo;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Commands;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// 044 with a Dinamo key store configured beside its Database one (stubs/Dinamo stands in for the
/// HSM): the admin listing and the key store commands, run as Program runs them (CommandManager).
/// </summary>
public sealed class DinamoKeyStoreCommandsTests : AmpliaHostTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own module address and no
    /// HSM state is shared between tests.
    /// </summary>
    private readonly string address = "dinamo-" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// The module's user and password are the same as the User and Password that Settings gives the
    /// Hsm store.
    /// </summary>
    public DinamoKeyStoreCommandsTests() => DinamoClient.CreateModule(address, "master", "master-secret");

    /// <summary>
    /// MinLength=8 is why every partition PIN and PUK here is eight characters ("12345678",
    /// "87654321"). PIN and PUK failures are capped at 3 and 5.
    /// </summary>
    protected override string[] Settings =>
    [
        "--KeyStores:Hsm:Type=Dinamo", $"--KeyStores:Hsm:Address={address}", "--KeyStores:Hsm:User=master", "--KeyStores:Hsm:Password=master-secret",
        "--CertificateManagement:PukPolicy:MinLength=8", "--CertificateManagement:PinAuth:MaxFailedAttempts=3", "--CertificateManagement:PukAuth:MaxFailedAttempts=5",
    ];

    /// <summary>
    /// Returns the command's exit code. The root service provider is passed in so the command
    /// resolves its own services from it.
    /// </summary>
    private Task<int> runAsync(params string[] args) => host.Services.GetRequiredService<CommandManager>().RunAsync(host.Services, args);

    [Fact]
    // Partitions made through the site's KeyService, one of them given a wrong PIN at the HSM outside the site.
    public async Task LockCheckScanReportsOnlyThePartitionWhoseHsmCountsFailuresTheSiteDidNot()
    {
        KeyStorePartition failed, normal;
        using (var scope = host.Services.CreateScope())
        {
            var keys = scope.ServiceProvider.GetRequiredService<KeyService>();
            failed = await keys.CreateKeyStorePartitionAsync("Hsm", subscription.Id, "12345678", "87654321");
            normal = await keys.CreateKeyStorePartitionAsync("Hsm", subscription.Id, "12345678", "87654321");
            await scope.ServiceProvider.GetRequiredService<EntitiesRepository>().SaveChangesAsync();
        }
        // Connects to the module directly, outside the site, with a wrong password. The HSM counts
        // that failure, but the site's own records do not.
        Assert.Equal(5002, Assert.Throws<DinamoException>(() => new DinamoClient().Connect(address, failed.Name, "wrong")).ErrorCode);
        var csv = Path.Combine(Directory.CreateTempSubdirectory("amplia-lock").FullName, "locks.csv");

        // With --scan and --output-path, the command writes a CSV whose first line is a header,
        // then exits with 0.
        Assert.Equal(0, await runAsync("check-key-store-partitions-lock", "--scan", "--output-path", csv));

        // Skip(1) drops the header. Single proves that only one partition was reported, even
        // though two were created.
        var row = Assert.Single(File.ReadAllLines(csv).Skip(1));
        // The row starts with the partition's id and name, then False and a count of 1, which is
        // the single wrong attempt made at the HSM.
        Assert.StartsWith($"{failed.Id},{failed.Name},False,1,", row);
        // Scanning only the partition with no outside failures exits with 1, and no output path is
        // given.
        Assert.Equal(1, await runAsync("check-key-store-partitions-lock", "--scan", "--partition", normal.Name));
    }

    [Fact]
    // A partition made with a PIN alone, as api/keys/protected makes it, has no PUK lock: it counts no PUK failures.
    public async Task LockCheckOfAPartitionWithoutAPukReportsItsPinLock()
    {
        KeyStorePartition partition;
        using (var scope = host.Services.CreateScope())
        {
            // No PUK argument is passed, so the partition has a PIN only.
            partition = await scope.ServiceProvider.GetRequiredService<KeyService>().CreateKeyStorePartitionAsync("Hsm", subscription.Id, "12345678");
            await scope.ServiceProvider.GetRequiredService<EntitiesRepository>().SaveChangesAsync();
        }
        var csv = Path.Combine(Directory.CreateTempSubdirectory("amplia-lock").FullName, "locks.csv");

        Assert.Equal(0, await runAsync("check-key-store-partitions-lock", "--partition", partition.Name, "--output-path", csv));

        // A full row of eight columns: every flag is False and every count is 0, including the PUK
        // pair.
        Assert.Equal($"{partition.Id},{partition.Name},False,0,False,0,False,0", Assert.Single(File.ReadAllLines(csv).Skip(1)));
    }

    [Fact]
    public void AdminListsTheConfiguredKeyStoresWithTheDefaultMarked()
    {
        using var scope = host.Services.CreateScope();
        var stores = controller<AdminController>(scope).GetKeyStores().Select(k => (k.Name, k.Type, k.IsDefault));
        // The order is Hsm first and then Database, and only Database is marked as the default.
        Assert.Equal([("Hsm", KeyStoreTypes.Dinamo, false), ("Database", KeyStoreTypes.Database, true)], stores);
    }

    [Fact]
    // A key kept with its partition's user, as older keys are, signs from the root with that partition's PIN.
    public async Task LegacyKeySignsFromTheRootWithItsPartitionsPin()
    {
        var store = host.Services.GetRequiredService<IKeyStoreProvider>().GetKeyStore("Hsm");
        var partition = await store.CreatePartitionAsync("12345678");
        DinamoKeyParameters key;
        using (var csp = await store.ConnectPartitionPinAsync(partition, "12345678"))
            key = (DinamoKeyParameters)await csp.CreateRSAKeyAsync("legacy", 2048);
        // Replaces the key's user with the partition's name, so the key looks like an older key
        // that is tied to its partition's user.
        key.UserId = partition.Name;

        using var root = await store.ConnectRootAsync();
        // A 2048-bit RSA signature is 2048 / 8 = 256 bytes. The hash is 32 zero bytes, which is
        // the SHA-256 length.
        Assert.Equal(256, (await root.SignHashAsync(key, new byte[32], System.Security.Cryptography.HashAlgorithmName.SHA256, "12345678")).Length);
    }

    [Fact]
    public async Task BenchmarkSignsWithAThrowawayHsmKeyAndDeletesIt()
    {
        var output = new StringWriter();
        var previous = Console.Out;
        // Captures what the command prints so the test can check its text.
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, await runAsync("key-store-benchmark", "Hsm", "3"));
        }
        finally
        {
            // Restored in finally so that a failing assertion does not leave Console.Out
            // redirected for later tests.
            Console.SetOut(previous);
        }
        // "3" is the hash count passed on the command line, and it appears in the timing line.
        Assert.Contains("Time to sign 3 hashes", output.ToString());
        // This text does not appear, so the command deleted its temporary key itself.
        Assert.DoesNotContain("Please manually delete key", output.ToString());
    }
}
