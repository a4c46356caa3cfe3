/*
 * Turns on background processing so that start-up registers recurring jobs in Hangfire storage.
 * The first test reads those registrations through a storage connection. Each test then seeds rows
 * on both sides of a cut-off, runs one cleanup job in a fresh scope with a null cancellation
 * token, and checks which rows remain.
 */
using Hangfire;
using Hangfire.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// The Hangfire jobs the site schedules: an instance that processes background jobs schedules the
/// cleanup jobs at start (Hangfire on the site's PostgreSQL database); the nonce and remote signature
/// state cleanups remove only what was kept until a past date, the event notification cleanup only
/// what is older than its retention.
/// </summary>
public class HangfireJobTests : TelreToHostTests
{
    /// <summary>
    /// Background processing is turned on for this class's host, and the recurring-job assertions
    /// depend on it.
    /// </summary>
    protected override string[] Settings => ["--General:ProcessBackgroundJobs=true"];

    [Fact]
    public async Task Start_schedules_the_cleanup_jobs_and_the_nonce_cleanup_removes_expired_nonces()
    {
        using (var connection = host.Services.GetRequiredService<JobStorage>().GetConnection())
        {
            var ids = connection.GetRecurringJobs().Select(j => j.Id).ToList();
            Assert.Contains(RecurringJobIds.CleanupUsedNonces, ids);
            Assert.Contains(RecurringJobIds.CleanupEventNotifications, ids);
            Assert.Contains(RecurringJobIds.CleanupRemoteSignatureStates, ids);
            // Under these settings the two bio-related recurring jobs must not be registered.
            Assert.DoesNotContain(RecurringJobIds.BioSubjectImageQualityCheckJob, ids);
            Assert.DoesNotContain(RecurringJobIds.ExpireOverdueBioManualValidations, ids);
        }

        // One nonce expires an hour from now and one expired an hour ago, so the cut-off is the
        // current time and only the second is removed.
        await addAsync(new UsedNonce { Value = "KEEP", KeepUntil = DateTimeOffset.UtcNow.AddHours(1) });
        await addAsync(new UsedNonce { Value = "GONE", KeepUntil = DateTimeOffset.UtcNow.AddHours(-1) });
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<CleanupUsedNoncesJob>().RunAsync(JobCancellationToken.Null);

        Assert.Equal(["KEEP"], await dbAsync(db => db.UsedNonces.Select(n => n.Value).ToListAsync()));
    }

    [Fact]
    public async Task Remote_signature_state_cleanup_removes_only_states_kept_until_a_past_date()
    {
        var kept = await addAsync(new RemoteSignatureState { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, KeepUntil = DateTimeOffset.UtcNow.AddHours(1) });
        await addAsync(new RemoteSignatureState { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, KeepUntil = DateTimeOffset.UtcNow.AddHours(-1) });

        using (var scope = host.Services.CreateScope())
            await ActivatorUtilities.CreateInstance<CleanupRemoteSignatureStatesJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        Assert.Equal([kept.Id], await dbAsync(db => db.RemoteSignatureStates.Select(r => r.Id).ToListAsync()));
    }

    [Fact]
    public async Task Event_notification_cleanup_removes_only_notifications_older_than_ten_monitoring_intervals()
    {
        // the default interval is 5 seconds: kept for 50
        var recent = await addAsync(new EventNotification { Name = "recent", Date = DateTimeOffset.Now.AddSeconds(-20) });
        // Five minutes old is past the 50-second retention, so this one is removed, while the
        // 20-second-old one is kept.
        await addAsync(new EventNotification { Name = "old", Date = DateTimeOffset.Now.AddMinutes(-5) });

        using (var scope = host.Services.CreateScope())
            await ActivatorUtilities.CreateInstance<CleanupEventNotificationsJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        Assert.Equal([recent.Id], await dbAsync(db => db.EventNotifications.Select(n => n.Id).ToListAsync()));
    }
}
