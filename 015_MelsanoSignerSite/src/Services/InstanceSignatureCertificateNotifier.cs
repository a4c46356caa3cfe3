/*
 * Keeps the list of addresses to notify about instance signature certificate changes as one
 * comma-joined setting, and turns that list into notifications. SetRecipientsAsync normalises and
 * validates the addresses, then writes the setting together with an audit event.
 * GetRecipientsAsync splits the stored value back into a list. AddNotificationsAsync builds one
 * notification per recipient under the configured culture and only adds them to the context,
 * without saving. Enqueue then schedules a notify job for each notification by its Id.
 */
namespace Melsano.Signer.Site.Services;

using System.ComponentModel.DataAnnotations;
using Api;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Pki;
using System.Linq.Expressions;


public class InstanceSignatureCertificateNotifier
{
    public const int MaxRecipientsLength = 600;

    /// <summary>
    /// Addresses containing this character are rejected, because parsing would otherwise split them
    /// in two.
    /// </summary>
    private const char RecipientSeparator = ',';
    private const int EventDetailsMaxLength = 1024;

    private readonly SettingRepository settingRepository;
    private readonly NotificationRepository notificationRepository;
    private readonly BusinessService businessService;
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly IJobScheduler jobScheduler;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly ITimeService timeService;
    private readonly ILogger<InstanceSignatureCertificateNotifier> logger;

    public InstanceSignatureCertificateNotifier(SettingRepository settingRepository, NotificationRepository notificationRepository, BusinessService businessService, AppDbContext dbContext, ExceptionBuilder exception, IJobScheduler jobScheduler, IOptions<GeneralConfig> generalConfig, ITimeService timeService, ILogger<InstanceSignatureCertificateNotifier> logger)
    {
        this.settingRepository = settingRepository;
        this.notificationRepository = notificationRepository;
        this.businessService = businessService;
        this.dbContext = dbContext;
        this.exception = exception;
        this.jobScheduler = jobScheduler;
        this.generalConfig = generalConfig;
        this.timeService = timeService;
        this.logger = logger;
    }

    /// <summary>
    /// Gets the list of recipient addresses (an empty list in case of none).
    /// </summary>
    public async Task<List<string>> GetRecipientsAsync()
    {
        // A missing setting gives a null value, which parses to an empty list.
        var setting = await settingRepository.SelectByKeyAsync(Classes.Constants.Settings.InstanceSignatureCertificateNotificationRecipients.Key);
        return parseRecipients(setting?.Value);
    }

    /// <summary>
    /// Replaces the list of recipient addresses (blank, null and duplicate (ignoring case) entries are removed).
    /// </summary>
    public async Task SetRecipientsAsync(IEnumerable<string> emails)
    {
        var recipients = (emails ?? Enumerable.Empty<string>()).
            Select(e => e?.Trim()).
            Where(e => !string.IsNullOrEmpty(e)).
            Distinct(StringComparer.OrdinalIgnoreCase).
            ToList();
        var emailValidator = new EmailAddressAttribute();
        // Only the first failing address is reported in the error.
        var invalid = recipients.FirstOrDefault(e => !emailValidator.IsValid(e) || e.Contains(RecipientSeparator));
        if (invalid != null)
        {
            throw exception.Api(ErrorCodes.InvalidInstanceSignatureCertificateNotificationRecipient, new { Recipient = invalid });
        }
        // An empty list is stored as null, so clearing all recipients removes the value instead of
        // saving an empty string.
        var value = recipients.Count == 0 ? null : string.Join(RecipientSeparator, recipients);
        // A null value compares as false here, so an empty list never trips the limit.
        if (value?.Length > MaxRecipientsLength)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateNotificationRecipientsTooLong, new { Max = MaxRecipientsLength });
        }

        var key = Classes.Constants.Settings.InstanceSignatureCertificateNotificationRecipients.Key;
        var setting = await settingRepository.SelectByKeyAsync(key);
        var previous = setting?.Value;
        // The comparison is exact and ordinal, so a reordered list or a change of case counts as a
        // change. An identical value writes nothing and records no event.
        if (previous == value)
        {
            return;
        }

        if (setting == null)
        {
            // The setting row is created on the first non-null save.
            setting = new() { Id = Guid.NewGuid(), Key = key };
            dbContext.Add(setting);
        }
        setting.Value = value;

        // Truncated to keep the event details within their limit.
        var details = $"recipients: {value ?? "none"}; previous: {previous ?? "none"}".Truncate(EventDetailsMaxLength);
        businessService.AddEntityEvent(EventTypes.Update, EntityTypes.Setting, setting.Id, SubscriptionSpecifier.Root, details);

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Adds notifications of the same kind to every listed recipient. If the list of recipients is empty, only logs and returns the empty list.
    /// </summary>
    public async Task<List<Notification>> AddNotificationsAsync(Func<string, Task<Notification>> createNotificationAsync)
    {
        var recipients = await GetRecipientsAsync();
        var notifications = new List<Notification>();
        if (recipients.Count == 0)
        {
            // With no recipients nothing is added to the context, and the caller gets an empty
            // list.
            logger.LogInformation("No address is listed to be notified about the instance signature certificate; nobody was notified");
            return notifications;
        }

        // Notifications are created one at a time inside the configured culture, which is disposed
        // after the loop.
        using (generalConfig.Value.GetCultureInfo().CreateContext())
        {
            foreach (var recipient in recipients)
            {
                notifications.Add(await createNotificationAsync(recipient));
            }
        }
        // Only tracked here; nothing is saved until the caller saves the context.
        dbContext.Notifications.AddRange(notifications);

        return notifications;
    }

    /// <summary>
    /// Adds the change notifications to the recipients. If the list of recipients is empty, only logs.
    /// </summary>
    public Task<List<Notification>> AddChangeNotificationsAsync(InstanceSignatureCertificateChangeKinds kind, PKCertificate certificate = null, ElectronicSignatureModes? mode = null)
    {
        // One change snapshot is shared by every recipient. AgentName is null when there is no
        // current agent, and Certificate is null when none is passed.
        var change = new InstanceSignatureCertificateChange
        {
            Kind = kind,
            AgentName = businessService.AgentIfAny()?.Name,
            Date = timeService.GetDateNow(),
            Certificate = certificate == null ? null : InstanceSignatureCertificateAuditInfo.From(certificate),
            Mode = mode
        };
        return AddNotificationsAsync(recipient => notificationRepository.CreateInstanceSignatureCertificateChangedNotificationAsync(recipient, change));
    }

    public void Enqueue(IEnumerable<Notification> notifications)
    {
        foreach (var notification in notifications)
        {
            // Schedules one job per notification, passing its Id and a null cancellation token.
            jobScheduler.Enqueue<INotifyJob>(j => j.RunAsync(notification.Id, Hangfire.JobCancellationToken.Null, null));
        }
    }

    private static List<string> parseRecipients(string value)
    {
        return string.IsNullOrEmpty(value) ? new List<string>() :
            value.Split(RecipientSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}
