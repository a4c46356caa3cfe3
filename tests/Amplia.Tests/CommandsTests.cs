/*
 * Runs the site's command-line tools through the registered CommandManager with a plain argument
 * list, and checks their exit codes and effects. The commands covered are a key cleanup on the
 * database, a blob check that writes a CSV report into the blob folder, and two signing commands
 * that refuse to run without the PKI SDK licence setting. The blob folder is a fresh temporary
 * directory per test instance and is handed to the host through Settings, so any report found
 * there was written by this run.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Commands;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Commands;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// The command-line tools 044 registers (Startup's AddCommand), run as Program runs them (CommandManager,
/// on the arguments before "--").
/// </summary>
public sealed class CommandsTests : AmpliaHostTests
{
    /// <summary>
    /// A new temporary directory per test instance. Both the blob store and the check-blobs report
    /// end up under it.
    /// </summary>
    private readonly string blobs = Directory.CreateTempSubdirectory("amplia-commands").FullName;

    // The site sends its mail through MailKit (no admin address is set here, so the blob check sends none).
    protected override string[] Settings => [$"--BlobStorage:Path={blobs}", "--Email:Type=MailKit"];

    /// <summary>
    /// Exit code 0 means success. The option test below expects 1 for an unknown option.
    /// </summary>
    private Task<int> runAsync(params string[] args) => host.Services.GetRequiredService<CommandManager>().RunAsync(host.Services, args);

    [Fact]
    public async Task OrphanedManagedCertificateKeysAreDeletedAndOtherKeysKept()
    {
        var orphan = await seedKeyAsync("orphan");
        var kept = await seedKeyAsync("kept");
        // Only this key gets a ManagedCertificateToBeIssuedId, a new Guid that matches no managed
        // certificate. The other key has none set and must be kept.
        await dbAsync(db => { db.Attach(orphan).Entity.ManagedCertificateToBeIssuedId = Guid.NewGuid(); return db.SaveChangesAsync(); });

        Assert.Equal(0, await runAsync("delete-orphaned-managed-certificate-keys"));

        // Deletion is soft: the command sets DateDeletedUtc, so deleted keys are found by that
        // column rather than by missing rows.
        var deleted = await dbAsync(db => Task.FromResult(db.Keys.Where(k => k.DateDeletedUtc != null).Select(k => k.Id).ToList()));
        Assert.Equal([orphan.Id], deleted);
    }

    [Fact]
    public async Task BlobCheckReportsEachBlobAgainstItsRecordedLengthAndDigest()
    {
        var ca = await seedCAAsync("Issuing");
        byte[] content = [0x30, 0x01, 0x05];
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.CACertificates, ca.Id.ToString(), content);
        // The CA's recorded length and digest are taken from the bytes just stored, so its blob
        // should pass. The certificate added next records a ContentLength of 10 but has no blob at
        // all.
        await dbAsync(db => { var c = db.Attach(ca).Entity; (c.ContentLength, c.ContentDigest) = (content.Length, Util.ComputeContentDigest(content)); return db.SaveChangesAsync(); });
        var missing = await addAsync(new Certificate
        {
            Id = Guid.NewGuid(), CAId = ca.Id, Kind = CertificateKinds.PublicKey, SubjectName = "Ana Souza", SerialNumber = "1", ContentDigest = "", Keywords = [],
            DateIssued = DateTimeOffset.Now, DateEffective = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1), ContentLength = 10,
        });

        Assert.Equal(0, await runAsync("check-blobs", "--download"));

        // Exactly one CSV is expected anywhere under the blob folder.
        var report = File.ReadAllLines(Directory.GetFiles(blobs, "*.csv", SearchOption.AllDirectories).Single());
        // The CA's row must end with "Passed," and the certificate without a blob must show an
        // Error column.
        Assert.EndsWith("Passed,", Assert.Single(report, l => l.Contains(ca.Id.ToString())));
        Assert.Contains(",Error,", Assert.Single(report, l => l.Contains(missing.Id.ToString())));
        Assert.Equal(1, await runAsync("check-blobs", "--bad-option"));
    }

    [Fact]
    // They sign with the CAs' keys through the PKI SDK, so they load its licence themselves first.
    public async Task PropagationAndRepairCommandsRefuseWithoutTheLicence()
    {
        using var scope = host.Services.CreateScope();
        // Both commands are resolved as ICommand and run with no arguments. Each must fail with a
        // message naming the PkiSuite:SdkLicense setting.
        foreach (var command in new ICommand[] { scope.ServiceProvider.GetRequiredService<PropagateCACertsCommand>(), scope.ServiceProvider.GetRequiredService<RepairBlobStorageCommand>() })
        {
            var refused = await Assert.ThrowsAsync<Exception>(() => command.RunAsync([]));
            Assert.Contains("PkiSuite:SdkLicense", refused.Message);
        }
    }
}
