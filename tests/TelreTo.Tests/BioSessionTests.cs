/*
 * Exercises bio sessions on a hosted app. A liveness session is started and read back through a
 * controller taken from a scope, and CleanupBioSessionsJob is run directly against seeded sessions
 * of three ages to show which ones it expires.
 */
using System.Security.Cryptography;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Hangfire;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Bio sessions: a liveness session is started through BioSessionsController (FaceTec 3D liveness,
/// the FaceTec server named by the settings is not called at start) and its status read back; the
/// cleanup job expires the sessions past their lifetime plus grace.
/// </summary>
public class BioSessionTests : TelreToHostTests
{
    /// <summary>
    /// Gives start what it needs without contacting FaceTec: an endpoint, a device key name and a
    /// fresh RSA public key whose line breaks are written as backslash-n so the PEM stays one
    /// argument; the lifetimes drive the cleanup test.
    /// </summary>
    protected override string[] Settings =>
    [
        "--FaceTec:Endpoint=http://127.0.0.1:9/", "--Bio:BioApiSessionExpiration=00:30:00", "--Bio:BioSessionUrlExpiration=00:10:00", "--Bio:CleanupExpirationGracePeriod=00:10:00",
        "--FaceTec:DeviceKeyIdentifier=device-key",
        $"--FaceTec:PublicFaceScanEncryptionKey={RSA.Create(2048).ExportSubjectPublicKeyInfoPem().Replace("\n", "\\n")}",
    ];

    [Fact]
    public async Task Liveness_session_is_started_with_its_connection_url_and_reads_as_not_ended()
    {
        using var scope = host.Services.CreateScope();
        var sessions = controller<BioSessionsController>(scope);

        var start = await sessions.StartLivenessSession(new StartLivenessSessionRequest
        {
            SubjectIdentifier = "52998224725",
            FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d,
        });
        Assert.Equal(BioSessionTypes.Liveness, start.SessionType);
        Assert.False(string.IsNullOrEmpty(start.SessionUrl));

        var status = await sessions.GetLivenessStatus(start.SessionId);
        // A null Success with no attempts means the session has not ended.
        Assert.Null(status.Success);
        Assert.Equal(0, status.FaceLivenessStatus.AttemptCount);

        // a return URL and a trusted origin together are refused
        await Assert.ThrowsAnyAsync<Exception>(() => sessions.StartLivenessSession(new StartLivenessSessionRequest
        {
            SubjectIdentifier = "52998224725",
            FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d,
            ReturnUrl = "https://app.example.com/back",
            TrustedOrigin = "https://app.example.com",
        }));
    }

    [Fact]
    public async Task Cleanup_job_expires_sessions_past_their_lifetime_and_grace_only()
    {
        var now = DateTimeOffset.UtcNow;
        // Started sessions are judged against the 30-minute lifetime plus the 10-minute grace, 40
        // minutes: one started 41 minutes ago expires, one started 39 minutes ago stays.
        var stale = await addAsync(new BioLivenessSession { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, DateCreated = now.AddHours(-1), DateStarted = now.AddMinutes(-41) });
        var running = await addAsync(new BioLivenessSession { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, DateCreated = now.AddHours(-1), DateStarted = now.AddMinutes(-39) });
        // Never started and created 21 minutes ago, past the 10-minute URL lifetime plus the
        // 10-minute grace, so it expires too.
        var unopened = await addAsync(new BioLivenessSession { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, DateCreated = now.AddMinutes(-21) });

        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<CleanupBioSessionsJob>().RunAsync(JobCancellationToken.Null);

        var expired = await dbAsync(db => db.BioSessions.Where(s => s.DateExpiredUtc != default).Select(s => s.Id).ToListAsync());
        // Both sides are ordered because the query returns ids in no set order.
        Assert.Equal(new[] { stale.Id, unopened.Id }.Order(), expired.Order());
    }
}
