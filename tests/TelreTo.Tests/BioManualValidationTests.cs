/*
 * Drives the manual-validation queue end to end against a hosted app. An authentication session is
 * enqueued through IBioManualValidationService, and rows are then seeded or rewritten straight in
 * the database to put the item into a given state. The sweep is run by looking up its recurring
 * job in Hangfire storage and invoking it as Hangfire would, and results are read back with
 * no-tracking queries and through BioManualValidationStatsService. The sweep test depends on the
 * order seed, sweep, backdate, sweep: the second sweep only expires the item because its enqueue
 * date was moved an hour back. A second class checks BioManualValidationResolver as pure calls
 * with no host.
 */
using System.Net;
using Hangfire;
using Hangfire.Storage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.ManualValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// The manual-validation queue: authentications enqueued for review by BioManualValidationService,
/// the sweep that closes what is overdue (the recurring job the start schedules where the queue is
/// enabled), and how verdicts resolve an item.
/// </summary>
public class BioManualValidationTests : TelreToHostTests
{
    /// <summary>
    /// Turns the queue on, and on by default for subscriptions so enqueueAsync can enqueue for the
    /// test subscription, and enables background job processing; sweepAsync needs the recurring
    /// sweep job in Hangfire storage, and its Single call throws if no job has that id.
    /// </summary>
    protected override string[] Settings =>
    [
        "--Bio:ManualValidation:Enabled=true", "--Bio:ManualValidation:DefaultEnabledOnSubscriptions=true",
        "--Bio:BioApiSessionExpiration=00:30:00", "--Bio:DefaultPlatformPreference=NoPreference",
        "--General:ProcessBackgroundJobs=true",
    ];

    [Fact]
    public async Task Sweep_releases_an_unanswered_analysis_and_expires_a_validation_past_its_sla()
    {
        var id = await enqueueAsync();
        // an analyst holding the item for five minutes without a verdict
        var user = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        // The analyst starts Online with a fresh poll, so the later switch to Away can only come
        // from the sweep.
        var analyst = await addAsync(new BioManualValidationAnalyst { Id = Guid.NewGuid(), UserId = user.Id, Status = BioManualValidationAnalystStatuses.Online, DateStatusChanged = DateTimeOffset.UtcNow, DateLastPoll = DateTimeOffset.UtcNow });
        // An analysis started five minutes ago with no outcome, holding slot 1 of the item.
        var held = await addAsync(new BioManualValidationAnalysis { Id = Guid.NewGuid(), ValidationId = id, AnalystId = analyst.Id, Role = BioManualValidationRoles.Analyst, Slot = 1, DateStarted = DateTimeOffset.UtcNow.AddMinutes(-5) });
        // Writes the status code column directly, without loading the entity, so the item reads as
        // under analysis as it would once an analyst took it.
        await dbAsync(db => db.BioManualValidations.Where(v => v.Id == id).ExecuteUpdateAsync(s => s.SetProperty(v => v.StatusCode, "ANLYS")));

        // First sweep: the held analysis is closed as NoResponse, its slot is cleared and the
        // analyst goes Away, while the item goes back to Pending because its enqueue time is still
        // recent.
        await sweepAsync();
        var analysis = await dbAsync(db => db.BioManualValidationAnalyses.Include(a => a.Analyst).SingleAsync(a => a.Id == held.Id));
        Assert.Equal(BioManualValidationAnalysisOutcomes.NoResponse, analysis.Outcome);
        Assert.Null(analysis.Slot);
        Assert.Equal(BioManualValidationAnalystStatuses.Away, analysis.Analyst.Status);
        Assert.Equal(BioManualValidationStatuses.Pending, (await validationAsync(id)).Status);

        // Moving the enqueue time an hour back puts the item past its SLA, so the next sweep
        // expires it instead of releasing it.
        await dbAsync(db => db.BioManualValidations.Where(v => v.Id == id)
            .ExecuteUpdateAsync(s => s.SetProperty(v => v.DateEnqueuedUtc, DateTime.UtcNow.AddHours(-1))));
        await sweepAsync();
        var expired = await validationAsync(id);
        Assert.Equal(BioManualValidationStatuses.Expired, expired.Status);
        Assert.NotNull(expired.DateResolved);

        // the period's stats count the expiry and the unanswered analysis
        using var scope = host.Services.CreateScope();
        // The window starts an hour back and ends a minute ahead, so events stamped during the
        // test fall inside it.
        var stats = await scope.ServiceProvider.GetRequiredService<BioManualValidationStatsService>().GetAsync(new() { StartDate = DateTimeOffset.UtcNow.AddHours(-1), EndDate = DateTimeOffset.UtcNow.AddMinutes(1) });
        // Nothing was approved; the only closure in the window is the expiry.
        Assert.Equal((0, 1), (stats.Process.Approved, stats.Process.Expired));
        // Only one analyst took part, so the analysts list has a single row, carrying the one
        // unanswered analysis.
        Assert.Equal(1, Assert.Single(stats.Analysts).NoResponse);
    }

    [Fact]
    public async Task Stats_answer_the_root_roles_that_run_validations_and_refuse_a_viewer()
    {
        // This caller has only the Viewer subscription role plus the root Manager role; it
        // succeeding where the plain viewer fails shows the root role is what grants access.
        var rootManager = await callerAsync(Roles.Viewer, [RootRoles.Manager]);
        var viewer = await callerAsync(Roles.Viewer);

        // The O format writes the UTC offset as +00:00, and a raw plus in a query string is read
        // as a space, so it is escaped as %2B.
        var stats = $"api/bio/manual-validations/stats?startDate={DateTimeOffset.UtcNow.AddDays(-1):O}&endDate={DateTimeOffset.UtcNow:O}".Replace("+", "%2B");

        Assert.Equal(HttpStatusCode.OK, (await rootManager.GetAsync(stats)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync(stats)).StatusCode);
        // the queue refuses a subscription viewer too
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.PostAsync("api/bio/manual-validations/analyses", null)).StatusCode);
    }

    /// <summary>
    /// Creates a subject and an authentication session for the test subscription, then enqueues the
    /// session in one scope and returns the new validation's id.
    /// </summary>
    private async Task<Guid> enqueueAsync()
    {
        var subject = await addAsync(new BioSubject { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Identifier = Guid.NewGuid().ToString("N"), DateCreated = DateTimeOffset.UtcNow });
        var session = await addAsync(new BioAuthenticationSession { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, SubjectId = subject.Id, SubjectIdentifier = subject.Identifier, DateCreated = DateTimeOffset.UtcNow, DateStarted = DateTimeOffset.UtcNow });
        using var scope = host.Services.CreateScope();
        // The session is loaded through this scope's BioService, so the enqueue works on an entity
        // of the same scope whose AppDbContext the SaveChangesAsync below commits.
        var tracked = await scope.ServiceProvider.GetRequiredService<BioService>().GetRequiredBioSessionAsync<BioAuthenticationSession>(session.Id);
        var validation = await scope.ServiceProvider.GetRequiredService<IBioManualValidationService>().EnqueueAsync(tracked);
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        return validation.Id;
    }

    /// <summary>Runs the sweep as the recurring job stored in Hangfire names it.</summary>
    private async Task sweepAsync()
    {
        // Runs the job as registered: type, method and stored arguments come from the recurring
        // job entry, the type is resolved from a fresh scope, and the returned Task is awaited.
        using var connection = host.Services.GetRequiredService<JobStorage>().GetConnection();
        var job = connection.GetRecurringJobs().Single(j => j.Id == RecurringJobIds.ExpireOverdueBioManualValidations).Job;
        using var scope = host.Services.CreateScope();
        await (Task)job.Method.Invoke(scope.ServiceProvider.GetRequiredService(job.Type), job.Args.ToArray())!;
    }

    /// <summary>
    /// AsNoTracking reads the row as stored rather than any tracked copy.
    /// </summary>
    private Task<BioManualValidation> validationAsync(Guid id) => dbAsync(db => db.BioManualValidations.AsNoTracking().SingleAsync(v => v.Id == id));
}

/// <summary>How the verdicts given on an item resolve it (BioManualValidationResolver).</summary>
public class BioManualValidationResolverTests
{
    [Fact]
    public void Verdicts_resolve_to_approval_rejection_or_a_manager_conflict()
    {
        // Resolution with managers enabled; only the fifth case turns them off.
        var managers = new BioManualValidationManagerConflictResolutionSettings { Enabled = true };
        var (approved, rejected, notSure) = (BioManualValidationAnalysisOutcomes.Approved, BioManualValidationAnalysisOutcomes.Rejected, BioManualValidationAnalysisOutcomes.NotSure);
        // One analyst approval sends the item back to Pending to wait for another verdict; two
        // approvals approve it, and an approval against a rejection becomes a conflict.
        Assert.Equal(BioManualValidationResolutionOutcomes.BackToPending, BioManualValidationResolver.Resolve(managers, BioManualValidationRoles.Analyst, [approved]));
        Assert.Equal(BioManualValidationResolutionOutcomes.Approved, BioManualValidationResolver.Resolve(managers, BioManualValidationRoles.Analyst, [approved, approved]));
        Assert.Equal(BioManualValidationResolutionOutcomes.Conflicted, BioManualValidationResolver.Resolve(managers, BioManualValidationRoles.Analyst, [approved, rejected]));
        // the manager's verdict alone decides; anything but an approval rejects
        Assert.Equal(BioManualValidationResolutionOutcomes.Rejected, BioManualValidationResolver.Resolve(managers, BioManualValidationRoles.Manager, [approved, rejected, notSure]));
        // without managers any rejection rejects at once
        Assert.Equal(BioManualValidationResolutionOutcomes.Rejected, BioManualValidationResolver.Resolve(new() { Enabled = false }, BioManualValidationRoles.Analyst, [rejected]));
        // a conflict is refused while another analysis of the item is open; a late verdict on an ended session abandons it
        Assert.Throws<ApiException>(() => BioManualValidationResolver.MapResolutionToValidationStatus(BioManualValidationResolutionOutcomes.Conflicted, hasOpenSiblingAnalysis: true, isSessionEnded: false));
        // An approval arriving after the session ended maps to Abandoned rather than Approved.
        Assert.Equal(BioManualValidationStatuses.Abandoned, BioManualValidationResolver.MapResolutionToValidationStatus(BioManualValidationResolutionOutcomes.Approved, false, isSessionEnded: true));
    }
}
