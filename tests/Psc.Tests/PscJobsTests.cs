/*
 * Runs the key-deletion job and the host's command-line tool inside the test host and checks what
 * they leave behind. A fake replaces the Amplia certificate service. It records every
 * managed-certificate id it is asked about and reports a deleted key only for deletedAtAmplia. The
 * job test seeds certificates in one scope, runs the job in a second and reads the results in a
 * third, so each step sees what the step before it saved. The command tests go through tool, which
 * captures console output and resets the process exit code after every run.
 */
using System.Reflection;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Jobs;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace Psc.Tests;

/// <summary>
/// The Hangfire job and the CLI commands 031 registers, run from the host's container.
/// </summary>
public sealed class PscJobsTests : PscHostTests
{
    /// <summary>
    /// Only this id gets IsKeyDeleted = true from the fake; every other certificate keeps its key.
    /// </summary>
    private readonly Guid deletedAtAmplia = Guid.NewGuid();
    /// <summary>
    /// A field rather than a local, so the test can read what the job asked even though the fake is
    /// created inside the job's own scope.
    /// </summary>
    private readonly List<Guid> askedAmplia = new();

    // Amplia keeps the keys; it answers whether a managed certificate's key was deleted.
    protected override void ConfigureOutsideServices(IServiceCollection services) =>
        services.AddScoped(_ => Fake<IAmpliaCertificateManagementService>.Create((m, a) =>
        {
            // The fake treats the first argument of whatever member is called as the
            // managed-certificate id.
            var id = (Guid)a[0]!;
            askedAmplia.Add(id);
            var model = new ManagedCertificateModel { Id = id, IsKeyDeleted = id == deletedAtAmplia };
            // ManagedCertificate is built from the model through its non-public instance
            // constructor, using reflection.
            return Task.FromResult((ManagedCertificate)Activator.CreateInstance(typeof(ManagedCertificate), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { model }, null)!);
        }));

    /// <summary>
    /// Builds a stored certificate from the newCertificate defaults, with the Amplia id and the
    /// last check time set; null means it was never checked.
    /// </summary>
    private static Certificate certificate(Guid managedCertificateId, DateTimeOffset? lastCheck)
    {
        var certificate = newCertificate();
        (certificate.ManagedCertificateId, certificate.DateOfLastKeyDeletionCheck) = (managedCertificateId, lastCheck);
        return certificate;
    }

    [Fact]
    public async Task KeyDeletionJobAsksAmpliaOnlyForCertificatesNotCheckedLatelyAndMarksDeletedKeys()
    {
        var kept = Guid.NewGuid();
        var checkedLately = Guid.NewGuid();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // Three cases: never checked, checked two days ago and checked an hour ago. Only the
            // last is expected to be skipped by the job.
            db.Certificates.AddRange(certificate(deletedAtAmplia, null), certificate(kept, DateTimeOffset.UtcNow.AddDays(-2)), certificate(checkedLately, DateTimeOffset.UtcNow.AddHours(-1)));
            await db.SaveChangesAsync();
        }
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<CheckKeyDeletionJob>().RunAsync(null!);

        // Both sides are sorted, so the order in which the job queries certificates does not
        // matter; the hour-old certificate must be absent.
        Assert.Equal(new[] { deletedAtAmplia, kept }.OrderBy(g => g), askedAmplia.OrderBy(g => g));
        using (var scope = host.Services.CreateScope())
        {
            var all = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Certificates.ToListAsync();
            Assert.Equal(new[] { deletedAtAmplia }, all.Where(c => c.IsKeyDeleted).Select(c => c.ManagedCertificateId));
            // Every certificate the job looked at gets a fresh check time; the five-minute window
            // leaves room for a slow run.
            Assert.All(all.Where(c => c.ManagedCertificateId != checkedLately), c => Assert.True(c.DateOfLastKeyDeletionCheck > DateTimeOffset.UtcNow.AddMinutes(-5)));
        }
    }

    [Fact]
    public async Task MobileDiagnosticSeedCommandPrintsTheStoredSeed()
    {
        byte[] seed;
        using (var scope = host.Services.CreateScope())
        {
            var secrets = scope.ServiceProvider.GetRequiredService<Melsano.Psc.Site.Services.SecretService>();
            secrets.InitializeMobileDiagnosticCodeSeedIfNecessary();
            seed = await secrets.GetMobileDiagnosticCodeSeedAsync();
        }
        var (exitCode, output) = tool("get-mobile-diag-seed");
        Assert.Equal(0, exitCode);
        // The seed is expected as Base32 without '=' padding, so the expected string strips the
        // padding too.
        Assert.Contains("(base32): " + OtpNet.Base32Encoding.ToString(seed).Replace("=", ""), output);
    }

    [Fact]
    public void GenCertCommandWritesASelfSignedTokenSigningCertificate()
    {
        // A fresh temp directory on every run, so a file left by an earlier run can't make the
        // test pass.
        var pfx = Path.Combine(Directory.CreateTempSubdirectory("psc").FullName, "oauth.pfx");
        Assert.Equal(0, tool("gen-cert", "psc-tokens", "pw", pfx).exitCode);
        using var certificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12FromFile(pfx, "pw");
        Assert.Equal("CN=psc-tokens", certificate.Subject);
        Assert.True(certificate.HasPrivateKey);
    }

    [Theory]
    [InlineData("issue-cert")]
    [InlineData("test-cms-signature")]
    public void PkiCommandsStopAtTheSdkLicence(string command)
    {
        var (exitCode, output) = tool(command, "ORD-1");
        Assert.Equal(1, exitCode);
        // A case-insensitive match on the stem, so both the licence and license spellings satisfy
        // it.
        Assert.Contains("licen", output, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sends both console streams into one writer, runs the host as a command-line tool with the
    /// arguments, and returns the exit code together with everything printed.
    /// </summary>
    private (int exitCode, string output) tool(params string[] args)
    {
        var output = new StringWriter();
        var (console, error) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            host.RunWebAppOrToolWithMelsanoSpa(args.ToList());
            // The exit code is read here, before the finally block resets it.
            return (Environment.ExitCode, output.ToString());
        }
        finally
        {
            Console.SetOut(console);
            Console.SetError(error);
            // Reset so one command's failure code doesn't leak into the next test or into the test
            // runner's own exit.
            Environment.ExitCode = 0;
        }
    }
}
