/*
 * Checks the query the CRL job uses to pick the CAs due for a new CRL, on a database seeded
 * directly through AppDbContext. Three CAs differ only in IsActive and in whether a CRL issue job
 * is still running. Only the active CA with no running job may be selected.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// The CRL check job (CheckCrlsJob) picks the CAs due for a CRL with the PostgreSQL query of PostgresDbContext.
/// </summary>
public class CrlScheduleTests
{
    [Fact]
    public async Task ActiveCAsWithoutACrlAreDueUnlessTheirCrlJobIsStillRunning()
    {
        // This class starts its own host instead of using AmpliaHostTests, and the using
        // declaration disposes that host at the end of the test.
        var (host, _, _) = await AmpliaSite.StartAsync();
        using var _h = host;
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var now = DateTimeOffset.UtcNow;

        var subscription = new Subscription { Id = Guid.NewGuid(), Name = "Tests" };
        var partition = new KeyStorePartition { Id = Guid.NewGuid(), KeyStore = "db" };
        // Each CA gets its own signing key, and all share one subscription and one partition with
        // the same CRL period and validity. Only IsActive and CrlIssueJobExpiresOn vary between
        // them.
        CA ca(string name, bool active, DateTimeOffset? jobExpiresOn) => new CA
        {
            Id = Guid.NewGuid(), Name = name, Key = new SigningKey { Id = Guid.NewGuid(), Name = name, Subscription = subscription, Partition = partition }, SubjectName = $"CN={name}", Kind = CertificateKinds.PrimitiveCertificate,
            ContentDigest = "", IsActive = active, CrlIssueJobExpiresOn = jobExpiresOn, CrlIssuePeriod = TimeSpan.FromHours(1), CrlIssueValidity = TimeSpan.FromDays(1),
        };
        var due = ca("Due", true, null);
        // The CA named Running has a job expiring five minutes after now, so at now its CRL job
        // still counts as running.
        db.CAs.AddRange(due, ca("Inactive", false, null), ca("Running", true, now.AddMinutes(5)));
        await db.SaveChangesAsync();

        // The query is given the same instant for both of its time arguments.
        var selected = await db.SelectCAsDueToIssueCrl(now, now).ToListAsync();

        Assert.Equal(new[] { due.Id }, selected.Select(c => c.Id));
    }
}
