using Hangfire;
using Melsano.Pki;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Threading;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// Warns administrators once per expiration milestone, or once per day while the certificate is
/// unusable. The last notified token is kept in a single setting shared by both kinds of notice.
/// </summary>
public class CheckInstanceSignatureCertificateExpirationJob : BaseJob, ICheckInstanceSignatureCertificateExpirationJob
{
    #region Constants

    /// <summary>
    /// Pending notices older than this are taken as lost rather than still being delivered.
    /// </summary>
    private static readonly TimeSpan StalePendingNotificationAge = TimeSpan.FromHours(1);

    /// <summary>
    /// Pending notices older than this are no longer sent again. With the age above, only notices
    /// created between 7 days and 1 hour ago are enqueued again.
    /// </summary>
    private static readonly TimeSpan StalePendingNotificationWindow = TimeSpan.FromDays(7);

    /// <summary>
    /// Followed by the date as yyyyMMdd in the default time zone, so the unusable notice repeats at
    /// most once per day.
    /// </summary>
    private const string UnusableTokenPrefix = "UNU-";

    #endregion Constants

    #region Fields

    private readonly ILogger<CheckInstanceSignatureCertificateExpirationJob> logger;
    private readonly InstanceSignatureCertificateService instanceSignatureCertificateService;
    private readonly InstanceSignatureCertificateNotifier notifier;
    private readonly NotificationRepository notificationRepository;
    private readonly SettingService settingService;
    private readonly AppDbContext dbContext;
    private readonly ITimeService timeService;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<InstanceSignatureCertificateConfig> instanceSignatureCertificateConfig;

    #endregion Fields

    #region Constructors

    public CheckInstanceSignatureCertificateExpirationJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ILogger<CheckInstanceSignatureCertificateExpirationJob> logger,
        InstanceSignatureCertificateService instanceSignatureCertificateService,
        InstanceSignatureCertificateNotifier notifier,
        NotificationRepository notificationRepository,
        SettingService settingService,
        AppDbContext dbContext,
        ITimeService timeService,
        IOptions<GeneralConfig> generalConfig,
        IOptions<InstanceSignatureCertificateConfig> instanceSignatureCertificateConfig)
        : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.instanceSignatureCertificateService = instanceSignatureCertificateService;
        this.notifier = notifier;
        this.notificationRepository = notificationRepository;
        this.settingService = settingService;
        this.dbContext = dbContext;
        this.timeService = timeService;
        this.generalConfig = generalConfig;
        this.instanceSignatureCertificateConfig = instanceSignatureCertificateConfig;
    }

    #endregion Constructors

    #region ScheduledJob

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await RunAsync(nameof(CheckInstanceSignatureCertificateExpirationJob), ct, token => runAsync(token));
    }

    #endregion ScheduledJob

    #region Private Methods

    private async Task runAsync(CancellationToken ct)
    {
        // Notices already queued but not yet sent would otherwise be left untouched by the
        // notifier, which only claims notices it has just queued.
        await reenqueueStalePendingNotificationsAsync();

        PKCertificate certificate;

        try
        {
            certificate = await readCertificateWithOneRetryAsync(ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Could not read the managed signature certificate to check its expiration");

            await notifyUnusableAsync(ct);

            // Rethrown after notifying so the job run is still recorded as failed.
            throw;
        }

        if (certificate is null)
        {
            // The certificate is gone, so a certificate notified about before cannot recover.
            // Forget the notified token, so that one that still holds (e.g. when certificate
            // loading is failing and an appsettings certificate is in use) notifies again.
            await clearNotifiedTokenAsync(ct);

            return;
        }

        // Checked before the expiration, so that expired subscribers are also warned when the
        // charset is wrong. Querying the active certificate also renews the re-read retry window,
        // so continued use after a changed charset is detected again.
        var createdWithWrongCharset = await instanceSignatureCertificateService
            .GetActiveCertificateIfPasswordCannotBeDecryptedAsync();

        if (createdWithWrongCharset is not null)
        {
            logger.LogError(
                "The stored password of the signature certificate {Thumbprint} can no longer be decrypted",
                InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256));

            await notifyUnusableAsync(ct);

            return;
        }

        var milestone = CertificateExpirationMilestoneCalculator.Compute(
            certificate.ValidityEnd.ToDefaultTimeZone(generalConfig),
            timeService.GetDateNow().ToDefaultTimeZone(generalConfig));

        if (milestone.Type == CertificateExpirationMilestoneTypes.None)
        {
            // Back within the validity window, e.g. when an appsettings certificate with an
            // earlier end date is replaced by the managed one.
            await clearNotifiedTokenAsync(ct);

            return;
        }

        var isExpired = milestone.Type == CertificateExpirationMilestoneTypes.Expired;

        // Captured now, so a later replacement of the certificate cannot make the notice describe another one.
        var certificateInfo = InstanceSignatureCertificateAuditInfo.From(certificate);

        // Writing the milestone token overwrites any unusable token, and the reverse holds as
        // well. So switching between the two states notifies again.
        var notifiedCount = await notifyOnceAsync(milestone.Token,
            recipient => notificationRepository.CreateInstanceSignatureCertificateExpirationNotificationAsync(recipient, certificateInfo, milestone.DaysRemaining, isExpired),
            ct);

        if (notifiedCount is not null)
        {
            logger.LogWarning(
                "Signature certificate expires on {ValidityEnd} ({DaysRemaining} day(s)); notified {RecipientCount} address(es) for milestone {Milestone}",
                certificate.ValidityEnd, milestone.DaysRemaining, notifiedCount, milestone.Token);
        }
    }

    private async Task<PKCertificate> readCertificateWithOneRetryAsync(CancellationToken ct)
    {
        try
        {
            return await instanceSignatureCertificateService.GetManagedCertificateAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A negative configured delay is clamped to 0, giving an immediate retry.
            var delay = TimeSpan.FromSeconds(Math.Max(0, instanceSignatureCertificateConfig.Value.UnusableRecheckDelayInSeconds));

            logger.LogWarning(ex,
                "Could not read the managed signature certificate, trying again in {DelaySeconds} seconds",
                delay.TotalSeconds);

            await Task.Delay(delay, ct);

            // A second failure is not caught here and propagates to runAsync.
            return await instanceSignatureCertificateService.GetManagedCertificateAsync();
        }
    }

    private async Task notifyUnusableAsync(CancellationToken ct)
    {
        // Converted to the default time zone so the token changes at local midnight, not UTC
        // midnight.
        var today = timeService.GetDateNow().ToDefaultTimeZone(generalConfig);
        var token = $"{UnusableTokenPrefix}{today:yyyyMMdd}";

        var notifiedCount = await notifyOnceAsync(token,
            recipient => notificationRepository.CreateInstanceSignatureCertificateUnusableNotificationAsync(recipient),
            ct);

        if (notifiedCount is not null)
        {
            logger.LogWarning(
                "Signature certificate is unusable; notified {RecipientCount} address(es)",
                notifiedCount);
        }
    }

    /// <summary>
    /// Creates one notice per recipient and enqueues it, unless the token was already notified.
    /// Returns the number of notices queued, or null when nothing was sent.
    /// </summary>
    private async Task<int?> notifyOnceAsync(string token, Func<string, Task<Notification>> createNotificationAsync, CancellationToken ct)
    {
        var notifiedToken = await settingService.GetValueAsync<string>(
            Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone);

        // Only the last sent token is compared. A token sent earlier and then replaced by another
        // is sent again.
        if (notifiedToken == token)
        {
            logger.LogInformation("Signature certificate notice {Token} was already sent, skipping", token);

            return null;
        }

        var notifications = await notifier.AddNotificationsAsync(createNotificationAsync);

        // With no notices created the token is not stored, so the next run tries again.
        if (notifications.Count == 0)
        {
            return null;
        }

        // The token and the created notices are saved in one SaveChangesAsync. Delivery is
        // enqueued only after that commit.
        await settingService.SetSettingAsync(
            Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone, token);

        await dbContext.SaveChangesAsync(ct);

        notifier.Enqueue(notifications);

        return notifications.Count;
    }

    /// <summary>
    /// Enqueues notices created in-transaction whose delivery was too slow. The notice is committed
    /// before the delivery is enqueued, so a process stopping between the two calls would leave it
    /// never delivered, with no other job revisiting it.
    /// </summary>
    private async Task reenqueueStalePendingNotificationsAsync()
    {
        // The UTC value is given an explicit zero offset before the window bounds are derived.
        var now = new DateTimeOffset(timeService.GetUtcNow(), TimeSpan.Zero);

        var stale = await notificationRepository.SelectPendingInstanceSignatureCertificateNotificationsAsync(
            createdAfter: now - StalePendingNotificationWindow,
            createdBefore: now - StalePendingNotificationAge);

        if (stale.Count == 0)
        {
            return;
        }

        notifier.Enqueue(stale);

        logger.LogWarning("Enqueued again {NotificationCount} signature certificate notice(s) still pending", stale.Count);
    }

    private async Task clearNotifiedTokenAsync(CancellationToken ct)
    {
        var notifiedToken = await settingService.GetValueAsync<string>(
            Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone);

        // Nothing stored, so the write and save are skipped.
        if (notifiedToken is null)
        {
            return;
        }

        await settingService.SetSettingAsync<string>(
            Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone, null);

        await dbContext.SaveChangesAsync(ct);
    }

    #endregion Private Methods
}
