/*
 * Starts the site through RegNgSite.StartAsync on PostgreSQL. The startup stops with an engine
 * startup exception that names the SDK licence setting, but migrations and service registrations
 * are already in place. The facts use that half-started host to resolve every controller and
 * registered command, run the used-nonce cleanup job directly, and call OrderService's
 * issue-instruction check. Each fact seeds and reads through its own scopes, and DisposeAsync
 * drops the database before disposing the host.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The site's jobs behind the licence check, through the site's own Startup registrations on PostgreSQL.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgHostTests : IAsyncLifetime
{
    IHost host = null!;
    /// <summary>
    /// The exception at which the startup stopped, kept so the first fact can read its message.
    /// </summary>
    Melsano.Spa.Engine.EngineStartupException stop = null!;

    public async Task InitializeAsync() => (host, stop) = await RegNgSite.StartAsync();

    public async Task DisposeAsync()
    {
        // The database is deleted through a scope of the same host before disposal, so the next
        // run starts without this run's rows.
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        host.Dispose();
    }

    [Fact]
    public async Task Start_MigratesThenStopsAtTheSdkLicence_AndEveryControllerResolves()
    {
        Assert.Contains("PkiSuite:SdkLicense", stop.Message);
        using var scope = host.Services.CreateScope();
        // No pending migrations shows the start migrated the database before it stopped.
        Assert.Empty(await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.GetPendingMigrationsAsync());
        var controllers = typeof(AppDbContext).Assembly.GetTypes().Where(t => typeof(ControllerBase).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        Assert.NotEmpty(controllers);
        var unresolved = new List<string>();
        // Resolution errors are gathered rather than thrown, so one failure lists every controller
        // that cannot be built.
        foreach (var type in controllers)
            try { ActivatorUtilities.CreateInstance(scope.ServiceProvider, type); }
            catch (InvalidOperationException e) { unresolved.Add(e.Message); }
        Assert.True(unresolved.Count == 0, string.Join("\n", unresolved));
    }

    [Fact]
    public async Task RegisteredCommandsAndJobsResolve_AndTheNonceCleanupJobDeletesOnlyExpiredNonces()
    {
        // The command list must hold send-pre-validation-email-to-pending-orders, and every
        // command type must build from a scope.
        var commands = host.Services.GetRequiredService<Melsano.Spa.Engine.Commands.CommandManager>().Commands.ToList();
        Assert.Contains(commands, c => c.Name == "send-pre-validation-email-to-pending-orders");
        using (var scope = host.Services.CreateScope())
            foreach (var command in commands)
                Assert.NotNull(ActivatorUtilities.CreateInstance(scope.ServiceProvider, command.Type));

        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // One nonce expired a minute ago and one is kept for an hour. After the job runs, only
            // kept may remain.
            db.UsedNonces.Add(new UsedNonce { Value = "old", KeepUntil = DateTimeOffset.UtcNow.AddMinutes(-1) });
            db.UsedNonces.Add(new UsedNonce { Value = "kept", KeepUntil = DateTimeOffset.UtcNow.AddHours(1) });
            await db.SaveChangesAsync();
        }
        // The job runs in its own scope with JobCancellationToken.Null, after the seeding scope
        // has saved and been disposed.
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.CleanupUsedNoncesJob>().RunAsync(Hangfire.JobCancellationToken.Null);

        using (var scope = host.Services.CreateScope())
            Assert.Equal("kept", Assert.Single(await scope.ServiceProvider.GetRequiredService<AppDbContext>().UsedNonces.ToListAsync()).Value);
    }

    [Fact]
    public async Task NonceCleanupJob_DeletesExpiredNoncesPastAFirstThousandThatHoldsAnUnexpiredOne()
    {
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The unexpired nonce is saved alone first, so it is inserted before the expired ones.
            // That makes 1001 rows, and all 1000 expired ones must go.
            db.UsedNonces.Add(new UsedNonce { Value = "kept", KeepUntil = DateTimeOffset.UtcNow.AddHours(1) });
            await db.SaveChangesAsync();
            db.UsedNonces.AddRange(Enumerable.Range(0, 1000).Select(i => new UsedNonce { Value = $"old{i}", KeepUntil = DateTimeOffset.UtcNow.AddMinutes(-1) }));
            await db.SaveChangesAsync();
        }
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.CleanupUsedNoncesJob>().RunAsync(Hangfire.JobCancellationToken.Null);

        using (var scope = host.Services.CreateScope())
            Assert.Equal("kept", Assert.Single(await scope.ServiceProvider.GetRequiredService<AppDbContext>().UsedNonces.ToListAsync()).Value);
    }

    [Fact]
    public async Task IssueInstructions_OnlyForOrdersWaitingIssue_AndNotAgainWithinTheCooldown()
    {
        using var scope = host.Services.CreateScope();
        var orders = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.OrderService>();

        // The second argument is null!, so both refusals must be decided from the order alone:
        // Pending is not waiting issue, and a resend stamped just now is within the cooldown.
        var pending = await orders.SendCertificateIssueInstructionsAsync(new BrazilOrder { Status = Melsano.AmpliaRegNg.Api.OrderStatus.Pending }, null!);
        var justSent = await orders.SendCertificateIssueInstructionsAsync(new BrazilOrder
        {
            Status = Melsano.AmpliaRegNg.Api.OrderStatus.WaitingIssue, LastResendIssueNotificationDate = DateTimeOffset.UtcNow,
        }, null!);

        Assert.Equal(Melsano.AmpliaRegNg.Api.SendCertificateIssueInstructionsFailures.NotWaitingIssue, pending.Failure);
        Assert.Equal(Melsano.AmpliaRegNg.Api.SendCertificateIssueInstructionsFailures.CoolingDown, justSent.Failure);
        // CanResendIn has to fall between 1 and 60 for a notification sent a moment ago.
        Assert.InRange(justSent.CanResendIn!.Value, 1, 60);
    }
}
