using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

public class WebhookService
{
    /// <summary>
    /// Counted after normalization, so blanks and duplicates do not count.
    /// </summary>
    public const int MaxSuspensionNotificationEmails = 10;

    public const int MaxDeliveriesPerBulkResend = 1000;

    /// <summary>
    /// Distinct events that failed since the webhook became unavailable.
    /// </summary>
    public const int MinimumFailedEventsBeforePause = 3;

    /// <summary>
    /// Webhook types not to be allowed as webhook subscriptions, either because they don't refer to any
    /// document or because they are internal to Signer.
    /// </summary>
    private static readonly HashSet<WebhookTypes> NonSubscribableTypes = new()
    {
        WebhookTypes.Test,
        WebhookTypes.DocumentsDeletedQueued
    };

    /// <summary>
    /// Time a webhook needs to be unavailable to receive its first alert.
    /// </summary>
    public static readonly TimeSpan FirstUnavailabilityAlert = TimeSpan.FromHours(8);

    /// <summary>
    /// Unavailability duration after which a webhook receives its second alert.
    /// </summary>
    public static readonly TimeSpan SecondUnavailabilityAlert = TimeSpan.FromHours(24);

    /// <summary>
    /// Unavailability duration after which a still unavailable webhook is paused, if it has failed enough events.
    /// </summary>
    public static readonly TimeSpan UnavailabilityPause = TimeSpan.FromHours(48);

    private readonly ExceptionBuilder exception;
    private readonly SettingService settingService;
    private readonly AppDbContext dbContext;
    private readonly BusinessService businessService;
    private readonly JsonService jsonService;
    private readonly RT.Comb.ICombProvider combProvider;
    private readonly ModelConverter mc;
    private readonly Spa.Engine.Services.IJobScheduler jobScheduler;
    private readonly AppGeneralConfig appGeneralConfig;
    private readonly IWebhookSender webhookSender;
    private readonly WebhookDeliveryRepository webhookDeliveryRepository;
    private readonly ILogger<WebhookService> logger;
    private readonly NotificationRepository notificationRepository;
    private readonly MailFormatter mailFormatter;
    private readonly Spa.Engine.Configuration.GeneralConfig generalConfig;
    private readonly WebhookRepository webhookRepository;
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ITimeService timeService;
    private readonly IServiceProvider serviceProvider;
    private readonly BusinessHoursConfig businessHoursConfig;

    public WebhookService(ExceptionBuilder exception, SettingService settingService, AppDbContext dbContext, BusinessService businessService,
                          JsonService jsonService, RT.Comb.ICombProvider combProvider, ModelConverter mc, IOptions<AppGeneralConfig> appGeneralConfig,
                          Spa.Engine.Services.IJobScheduler jobScheduler, IWebhookSender webhookSender,
                          WebhookDeliveryRepository webhookDeliveryRepository, ILogger<WebhookService> logger, NotificationRepository notificationRepository,
                          MailFormatter mailFormatter, IOptions<BusinessHoursConfig> businessHoursConfig, IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
                          WebhookRepository webhookRepository, IServiceScopeFactory scopeFactory, ITimeService timeService,
                          IServiceProvider serviceProvider)
    {
        this.exception = exception;
        this.settingService = settingService;
        this.dbContext = dbContext;
        this.businessService = businessService;
        this.jsonService = jsonService;
        this.combProvider = combProvider;
        this.mc = mc;
        this.jobScheduler = jobScheduler;
        this.appGeneralConfig = appGeneralConfig.Value;
        this.webhookSender = webhookSender;
        this.webhookDeliveryRepository = webhookDeliveryRepository;
        this.logger = logger;
        this.notificationRepository = notificationRepository;
        this.mailFormatter = mailFormatter;
        this.generalConfig = generalConfig.Value;
        this.businessHoursConfig = businessHoursConfig.Value;
        this.webhookRepository = webhookRepository;
        this.scopeFactory = scopeFactory;
        this.timeService = timeService;
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// GetUtcNow is taken as UTC, with offset zero.
    /// </summary>
    private DateTimeOffset utcNow() => new DateTimeOffset(timeService.GetUtcNow(), TimeSpan.Zero);

    public async Task<List<WebhookJson>> GetWebhooksAsync(Subscription subscription)
    {
        // Read-only path, taken inside a transaction or when the import did not happen: rows are
        // built from the blob without being saved. An unreadable blob yields an empty list.
        if (hasLegacySettings(subscription) && (isInTransaction() || !await ImportLegacySettingsAsync(subscription)))
        {
            return (await readLegacyWebhooksAsync(subscription, utcNow()))?
                       .ConvertAll(toJson)
                   ?? new List<WebhookJson>();
        }

        return (await webhookRepository.SelectActiveAsync(subscription.Id))
            .ConvertAll(toJson);
    }

    public Task<bool> HasWebhooksAsync(Subscription subscription)
    {
        // True as soon as a blob pointer exists, even if that blob turns out to hold no webhooks.
        return Task.FromResult(hasLegacySettings(subscription) || subscription.HasActiveWebhooks);
    }

    public async Task<WebhookJson> GetWebhookAsync(Subscription subscription, Guid? webhookId)
    {
        var webhooks = await GetWebhooksAsync(subscription);

        if (webhookId != null)
        {
            // Guid.Empty stands for the webhook whose id is the subscription's own, as imported
            // from version 1 settings.
            var id = webhookId == Guid.Empty ? subscription.Id : webhookId.Value;
            return webhooks.Find(w => w.Id == id);
        }

        // With no id, the first webhook is returned, or null when there is none.
        return webhooks.FirstOrDefault();
    }

    private static bool hasLegacySettings(Subscription subscription)
    {
        return !string.IsNullOrEmpty(subscription.WebhookSettingsJsonStorageId);
    }

    /// <summary>
    /// Whether the context has an open transaction, in which case the legacy settings are read but not imported.
    /// </summary>
    private bool isInTransaction()
    {
        return dbContext.Database.CurrentTransaction != null;
    }

    /// <summary>
    /// Materializes the webhooks previously stored as <see cref="WebhookSettingsJson"/> into <see cref="Webhook"/> rows,
    /// then clears the subscription's pointer to the settings blob.
    ///
    /// Returns whether there was anything to import.
    /// </summary>
    public async Task<bool> ImportLegacySettingsAsync(Subscription subscription)
    {
        // Inside an open transaction nothing is imported. GetWebhooksAsync then reads the blob
        // without saving, and the pointer stays for a later request to import.
        if (!hasLegacySettings(subscription) || isInTransaction())
        {
            return false;
        }

        var storageId = subscription.WebhookSettingsJsonStorageId;

        var legacyWebhooks = await readLegacyWebhooksAsync(subscription, utcNow());
        // An unreadable blob keeps its pointer, so a later request tries the import again.
        if (legacyWebhooks == null)
        {
            return false;
        }

        /*
         * A context of its own, so that the import is saved apart from the changes pending on the calling context.
         */
        using (var scope = scopeFactory.CreateScope())
        {
            var scopedDbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var scopedRepository = scope.ServiceProvider.GetRequiredService<WebhookRepository>();

            scopedDbContext.Webhooks.AddRange(legacyWebhooks);

            try
            {
                await scopedDbContext.SaveChangesAsync();
                logger.LogInformation("Imported {WebhookCount} webhook(s) of subscription {SubscriptionId} from settings blob {StorageId}", legacyWebhooks.Count, subscription.Id, storageId);
            }
            catch (DbUpdateException ex)
            {
                /*
                 * Another request may have imported them between reading the blob and inserting the rows,
                 * in which case the second insert fails instead of duplicating them.
                 *
                 * Otherwise keep the blob and let the caller read it; the next request simply retries the import.
                 */
                if (!(legacyWebhooks.Count > 0 && await scopedRepository.AnyActiveAsync(subscription.Id)))
                {
                    logger.LogError(ex, "Error saving the webhooks of subscription {SubscriptionId} read from settings blob {StorageId}; they were not imported and the blob is kept", subscription.Id, storageId);
                    return false;
                }

                logger.LogInformation(ex, "Webhooks of subscription {SubscriptionId} were already imported by a concurrent request", subscription.Id);
            }

            // The second argument is taken from the rows stored after the save, not from this
            // import alone. It therefore also holds when a concurrent request did the import.
            await scopedRepository.ClearLegacySettingsPointerAsync(subscription.Id, await scopedRepository.AnyActiveAsync(subscription.Id));
        }

        /*
         * Keep the change out of the current context too, or the caller's own SaveChangesAsync would write
         * back the same values.
         */
        subscription.WebhookSettingsJsonStorageId = null;
        // The in-memory subscription mirrors what was imported, without waiting for a reload.
        subscription.HasActiveWebhooks = legacyWebhooks.Count > 0;
        var entry = dbContext.Entry(subscription);
        if (entry.State != EntityState.Detached)
        {
            // Setting the original value equal to the current one, as well as clearing IsModified,
            // also keeps a later DetectChanges from flagging the property again.
            entry.Property(s => s.WebhookSettingsJsonStorageId).IsModified = false;
            entry.Property(s => s.WebhookSettingsJsonStorageId).OriginalValue = null;

            entry.Property(s => s.HasActiveWebhooks).IsModified = false;
            entry.Property(s => s.HasActiveWebhooks).OriginalValue = subscription.HasActiveWebhooks;
        }

        return true;
    }

    /// <summary>
    /// The webhooks stored as <c>WebhookSettingsJson</c>, as rows - without saving anything - or null
    /// when they can not be read.
    /// </summary>
    private async Task<List<Webhook>> readLegacyWebhooksAsync(Subscription subscription, DateTimeOffset now)
    {
        var storageId = subscription.WebhookSettingsJsonStorageId;

        WebhookSettingsJson legacy;
        try
        {
            legacy = await GetWebhookSettingsAsync(storageId, migrateToLatestVersion: true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error reading the webhook settings blob {StorageId} of subscription {SubscriptionId}; its webhooks were not imported", storageId, subscription.Id);
            return null;
        }

        /*
         * Ordered as SQL Server orders their ids.
         */
        var migratedWebhooks = (legacy?.Webhooks ?? new List<WebhookJson>())
            .OrderBy(w => new SqlGuid(w.Id))
            .ToList();

        return migratedWebhooks
            .Select(
                (legacy, i) => new Webhook
                {
                    /*
                     * Keep the same WebhookId that the deliveries of this webhook already point to.
                     * Webhooks without one, migrated from version 1 of the settings, take the subscription's Id.
                     */
                    Id = legacy.Id == Guid.Empty ? subscription.Id : legacy.Id,
                    SubscriptionId = subscription.Id,
                    Url = legacy.Url,
                    AuthType = legacy.AuthType,
                    Token = legacy.Token,
                    IsPaused = legacy.IsPaused,
                    MaxFailuresPerHour = legacy.MaxFailuresPerHour,
                    SuspensionNotificationEmails = normalizeEmails(legacy.SuspensionNotificationEmails),
                    SuspensionClearedAt = legacy.SuspensionClearedAt,
                    SuspensionNotifiedAt = legacy.SuspensionNotifiedAt,
                    UsesLegacyTimeout = true,
                    CreationDate = now.AddMilliseconds(i)
                })
            .ToList();
    }

    private WebhookJson toJson(Webhook webhook)
    {
        return new WebhookJson
        {
            Id = webhook.Id,
            Url = webhook.Url,
            AuthType = webhook.AuthType,
            Token = webhook.Token,
            IsPaused = webhook.IsPaused,
            MaxFailuresPerHour = webhook.MaxFailuresPerHour,
            SuspensionNotificationEmails = webhook.SuspensionNotificationEmails,
            SuspensionClearedAt = webhook.SuspensionClearedAt,
            SuspensionNotifiedAt = webhook.SuspensionNotifiedAt,
            EventTypes = webhook.EventTypes,
            UnavailabilityAlertsEnabled = webhook.UnavailabilityAlertsEnabled,
            UnavailableSince = webhook.UnavailableSince,
            /*
             * Webhooks migrated from WebhookSettingsJson keep the legacy timeout; the others use
             * AppGeneralConfig.WebhookTimeoutSeconds.
             */
            TimeoutSeconds = webhook.UsesLegacyTimeout
                ? null
                : appGeneralConfig.WebhookTimeoutSeconds
        };
    }

    /// <summary>
    /// Reads the settings.
    /// </summary>
    /// <param name="storageId">Binary storage ID of the json</param>
    /// <param name="migrateToLatestVersion">Convert old versions of the json to the current version</param>
    public async Task<WebhookSettingsJson> GetWebhookSettingsAsync(string storageId, bool migrateToLatestVersion = false)
    {
        if (string.IsNullOrEmpty(storageId))
        {
            return null;
        }

        var settings = await jsonService.GetSettingsModelAsync<WebhookSettingsJson>(storageId);

        // migrate from version 1 to 2
        if (migrateToLatestVersion && settings.Version == "1")
        {
            var migratedSettings = new WebhookSettingsJson();
            if (!string.IsNullOrEmpty(settings.Url))
            {
                // No Id is set, so the import gives this webhook the subscription's Id.
                migratedSettings.Webhooks.Add(new WebhookJson
                {
                    Url = settings.Url,
                    AuthType = settings.AuthType,
                    Token = settings.Token
                });
            }

            settings = migratedSettings;
        }

        return settings;
    }

    /// <summary>
    /// Saves the settings.
    /// </summary>
    /// <param name="storageId">Binary storage ID of the json</param>
    /// <param name="webhookSettings">The settings being saved</param>
    private async Task saveWebhookJsonAsync(string storageId, WebhookSettingsJson webhookSettings)
    {
        await jsonService.UpdateSettingsAsync(storageId, webhookSettings);
    }

    public async Task UpdateBillingIntegrationsAsync(Api.Billing.BillingIntegrationsModel request)
    {
        string fileToDelete = null;

        if (request.Webhook.Enabled)
        {
            // Billing webhooks are validated as non-organization, which rules out HMAC.
            ValidateIntegrations(request.Webhook, "Webhook", false);
        }

        var webhookSetting = Constants.Settings.BillingWebhookSettingsJsonStorageId;
        var storageId = await settingService.GetValueAsync(webhookSetting);

        if (!request.Webhook.Enabled)
        {
            fileToDelete = storageId;
            // Saved together with the entity event in the single SaveChangesAsync below.
            await settingService.SetSettingAsync(webhookSetting, null);
        }
        else
        {
            // An existing blob is overwritten in place. A new id is only created the first time.
            storageId ??= Guid.NewGuid().ToString();

            await saveWebhookJsonAsync(storageId, new WebhookSettingsJson(request.Webhook));

            await settingService.SetSettingAsync(webhookSetting, storageId);
        }

        businessService.AddEntityEvent(EventTypes.AlteracaoConfigWebhookFaturamento, EntityTypes.Organization, Spa.Engine.SubscriptionSpecifier.Root.Specifier, Spa.Engine.SubscriptionSpecifier.Root);

        await dbContext.SaveChangesAsync();

        // The old blob is deleted only after the setting stops pointing to it has been saved.
        if (fileToDelete != null)
        {
            jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.Settings, fileToDelete, null));
        }
    }

    /// <summary>
    /// Validates the properties of a webhook.
    /// </summary>
    public void ValidateIntegrations(WebhookSettingsData webhook, string prefix = "", bool isOrganizationWebhook = true)
    {
        if (!string.IsNullOrEmpty(prefix))
        {
            // Field keys become e.g. "Webhook.Url".
            prefix += ".";
        }

        if (string.IsNullOrEmpty(webhook.Url))
        {
            businessService.AddModelError(prefix + nameof(webhook.Url), "The URL is required.");
        }

        // The else-if keeps a rejected HMAC from also being reported as missing a token. HMAC
        // never needs a token from the request, since the secret is generated.
        if (webhook.AuthType == WebhookAuthenticationTypes.HmacHeader && !isOrganizationWebhook)
        {
            businessService.AddModelError(prefix + nameof(webhook.AuthType), "HMAC signatures are only available for organization webhooks.");
        }
        else if (webhook.AuthType != WebhookAuthenticationTypes.None &&
                 webhook.AuthType != WebhookAuthenticationTypes.HmacHeader &&
                 string.IsNullOrEmpty(webhook.Token))
        {
            businessService.AddModelError(prefix + nameof(webhook.Token), "The token is required.");
        }

        // Null passes, meaning no hourly limit.
        if (webhook.MaxFailuresPerHour is < 1)
        {
            businessService.AddModelError(prefix + nameof(webhook.MaxFailuresPerHour), "The maximum number of failures per hour must be at least 1.");
        }

        // Normalized before counting, so blanks and case-only duplicates do not count towards the
        // limit.
        var suspensionNotificationEmails = normalizeEmails(webhook.SuspensionNotificationEmails);
        if (suspensionNotificationEmails.Count > MaxSuspensionNotificationEmails)
        {
            businessService.AddModelError(prefix + nameof(webhook.SuspensionNotificationEmails), $"At most {MaxSuspensionNotificationEmails} e-mail addresses can be notified.");
        }

        foreach (var email in suspensionNotificationEmails.Where(e => !Validations.IsValidEmail(e)))
        {
            businessService.AddModelError(prefix + nameof(webhook.SuspensionNotificationEmails), "Invalid e-mail address: " + email);
        }

        if (webhook.UnavailabilityAlertsEnabled && suspensionNotificationEmails.Count == 0)
        {
            businessService.AddModelError(prefix + nameof(webhook.SuspensionNotificationEmails), "Unavailability alerts need at least one e-mail address to notify.");
        }

        var notSupported = (webhook.EventTypes ?? new List<WebhookTypes>())
            .Where(t => NonSubscribableTypes.Contains(t) || !Enum.IsDefined(t))
            .ToList();
        if (notSupported.Any())
        {
            businessService.AddModelError(prefix + nameof(webhook.EventTypes), "Event types not available for webhooks: " + string.Join(", ", notSupported));
        }

        // Errors are collected for every field and only checked together here.
        businessService.EnsureValidModel();
    }

    #region Subscription Integrations
    public async Task<WebhookSettingsModel> AddWebhookAsync(Subscription subscription, WebhookSettingsData request)
    {

        ensureOrganization(subscription);
        ValidateIntegrations(request);

        /*
         * Before counting. An organization with up to MaxWebhooksPerOrganization webhooks stored as
         * WebhookSettingsJson would otherwise start from zero rows here, and could double that limit
         * by adding the new webhook on top of them.
         */
        await ImportLegacySettingsAsync(subscription);

        var count = await webhookRepository.CountActiveAsync(subscription.Id);
        if (count >= appGeneralConfig.MaxWebhooksPerOrganization)
        {
            throw exception.Api(ErrorCodes.CannotAddMoreWebhooks);
        }

        var webhook = new Webhook
        {
            Id = combProvider.Create(),
            SubscriptionId = subscription.Id,
            CreationDate = utcNow()
        };

        var generatedSecret = applyRequest(webhook, request, isNew: true);

        webhookRepository.Add(webhook);

        subscription.HasActiveWebhooks = true;

        await saveWebhookChangesAsync(subscription);

        return toModel(webhook, generatedSecret);
    }

    public async Task DeleteWebhookAsync(Subscription subscription, Guid webhookId)
    {
        var webhook = await selectForUpdateAsync(subscription, webhookId);

        // Soft delete: the row stays for the deliveries that point to it.
        webhook.IsDeleted = true;
        webhook.DeletionDate = utcNow();

        // The deletion is not saved yet, so the webhook being deleted is excluded explicitly.
        subscription.HasActiveWebhooks = await webhookRepository.AnyActiveExceptAsync(subscription.Id, webhookId);

        await saveWebhookChangesAsync(subscription);
    }

    public async Task<WebhookSettingsModel> UpdateWebhookAsync(Subscription subscription, Guid webhookId, WebhookSettingsData request)
    {
        ensureOrganization(subscription);
        ValidateIntegrations(request);

        var webhook = await selectForUpdateAsync(subscription, webhookId);

        var generatedSecret = applyRequest(webhook, request, isNew: false);

        await saveWebhookChangesAsync(subscription);

        return toModel(webhook, generatedSecret);
    }

    /// <summary>
    /// Applies a request onto a webhook.
    /// </summary>
    /// <param name="webhook">The webhook being created or updated</param>
    /// <param name="request">The data sent by the SPA</param>
    /// <param name="isNew"><c>True</c> when the webhook is being created, <c>false</c> when it is being updated</param>
    /// <returns>The generated secret, only when this webhook is signing its requests with HMAC for the first time.</returns>
    private static string applyRequest(Webhook webhook, WebhookSettingsData request, bool isNew)
    {
        string generatedSecret = null;

        if (request.AuthType == WebhookAuthenticationTypes.HmacHeader)
        {
            // An existing HMAC secret survives an update. A switch to HMAC from another type, a
            // regeneration request or an empty token always produces a new one.
            var keepSecret = !isNew
                             && webhook.AuthType == WebhookAuthenticationTypes.HmacHeader
                             && !request.RegenerateSecret
                             && !string.IsNullOrEmpty(webhook.Token);

            if (!keepSecret)
            {
                generatedSecret = WebhookSignature.GenerateSecret();
                webhook.Token = generatedSecret;
            }
        }
        else
        {
            // Leaving HMAC replaces the secret with the token from the request.
            webhook.Token = request.Token;
        }

        webhook.Url = request.Url;
        webhook.AuthType = request.AuthType;
        webhook.MaxFailuresPerHour = request.MaxFailuresPerHour;
        webhook.SuspensionNotificationEmails = normalizeEmails(request.SuspensionNotificationEmails);
        // Duplicates are dropped and the list is sorted, so the same selection in any order is
        // stored identically.
        webhook.EventTypes = (request.EventTypes ?? new List<WebhookTypes>())
            .Distinct()
            .OrderBy(t => t)
            .ToList();
        webhook.UnavailabilityAlertsEnabled = request.UnavailabilityAlertsEnabled;

        // Any edit moves the webhook onto the configured timeout.
        webhook.UsesLegacyTimeout = false;

        // Resetting the level makes the alerts start again from the first one if they are
        // re-enabled later.
        if (!webhook.UnavailabilityAlertsEnabled)
        {
            webhook.UnavailabilityAlertLevel = WebhookUnavailabilityAlertLevel.None;
        }

        return generatedSecret;
    }

    private WebhookSettingsModel toModel(Webhook webhook, string generatedSecret = null)
    {
        var model = mc.ToModel(toJson(webhook));

        model.GeneratedSecret = generatedSecret;

        return model;
    }

    public async Task ClearSuspensionAsync(Subscription subscription, Guid webhookId)
    {
        var webhook = await selectForUpdateAsync(subscription, webhookId);

        webhook.SuspensionClearedAt = utcNow();

        await saveWebhookChangesAsync(subscription);
    }

    private static List<string> normalizeEmails(List<string> emails)
    {
        // The first spelling of case-only duplicates is the one kept.
        return (emails ?? new List<string>())
                       .Where(e => !string.IsNullOrWhiteSpace(e))
                       .Select(e => e.Trim())
                       .Distinct(StringComparer.OrdinalIgnoreCase)
                       .ToList();
    }

    public async Task SetPausedAsync(Subscription subscription, Guid webhookId, bool isPaused)
    {
        var webhook = await selectForUpdateAsync(subscription, webhookId);

        // No change means nothing is saved and no entity event is written.
        if (webhook.IsPaused == isPaused)
        {
            return;
        }

        webhook.IsPaused = isPaused;

        if (!isPaused)
        {
            /*
             * Reactivating a webhook calls for a clean slate: the unavailability episode is considered over,
             * so that after the next delivery failure the alert levels start again, and not where they stopped.
             */
            webhook.UnavailableSince = null;
            webhook.UnavailabilityAlertLevel = WebhookUnavailabilityAlertLevel.None;
        }

        await saveWebhookChangesAsync(subscription);
    }

    private void ensureOrganization(Subscription subscription)
    {
        // Only subscriptions without an owner can manage webhooks.
        if (subscription.OwnerId != null)
        {
            throw exception.Api(ErrorCodes.OnlyRootSubscriptionCanBeUsedForAction);
        }
    }

    private async Task<Webhook> selectForUpdateAsync(Subscription subscription, Guid webhookId)
    {
        ensureOrganization(subscription);

        // Imported first so that webhooks still held in the blob exist as rows that can be
        // selected.
        await ImportLegacySettingsAsync(subscription);

        // Guid.Empty maps to the subscription's id, as in GetWebhookAsync.
        var id = webhookId == Guid.Empty ? subscription.Id : webhookId;

        var webhook = await webhookRepository.SelectActiveForUpdateAsync(subscription.Id, id);

        return webhook
               ?? throw exception.Api(ErrorCodes.WebhookNotFound);
    }

    public async Task<List<WebhookSettingsModel>> GetWebhookModelsAsync(Subscription subscription)
    {
        return await buildModelsAsync<WebhookSettingsModel>(subscription);
    }

    private async Task<List<T>> buildModelsAsync<T>(Subscription subscription) where T : WebhookSettingsModel, new()
    {
        var webhooks = await GetWebhooksAsync(subscription);

        var models = new List<T>();
        foreach (var webhook in webhooks)
        {
            var model = mc.ToModel<T>(webhook);

            /* A suspended webhook still lists the hour it will be receiving webhooks again, drawn from its own counters. */
            if (await isSuspendedAsync(subscription.Id, webhook))
            {
                // The end of the current UTC hour, when the counter starts again: at 14:37 UTC it
                // is 15:00 UTC.
                model.SuspendedUntil = currentHourStartUtc().AddHours(1);
            }

            models.Add(model);
        }

        return models;
    }

    /// <summary>
    /// Webhooks with their attempts recorded in the last 24 hours, summarized per webhook and per status,
    /// so as to show how each webhook has been behaving.
    /// </summary>
    public async Task<List<WebhookSummaryModel>> GetWebhookSummariesAsync(Subscription subscription)
    {
        var models = await buildModelsAsync<WebhookSummaryModel>(subscription);

        var since = utcNow().UtcDateTime.AddHours(-24);

        var counts = await webhookDeliveryRepository.CountByWebhookAndStatusSinceAsync(subscription.Id, since);

        var countsByWebhook = counts.ToLookup(c => c.WebhookId);

        foreach (var model in models)
        {
            model.Health = new WebhookHealthModel
            {
                Succeeded = countByStatus([WebhookDeliveryStatus.Succeeded]),
                Failed = countByStatus([WebhookDeliveryStatus.Failed]),
                /* Not sent counts both paused and suspended deliveries. */
                NotSent = countByStatus([WebhookDeliveryStatus.NotSent, WebhookDeliveryStatus.SuspensionActive])
            };

            int countByStatus(WebhookDeliveryStatus[] statuses)
            {
                // Counts come back with encoded status codes, so the statuses are encoded the same
                // way before comparing.
                var codes = statuses.Select(s => Spa.Engine.EnumEncoding.GetCode(s)).ToList();

                // A webhook with no deliveries finds an empty group in the lookup, which gives 0.
                return countsByWebhook[model.Id].Where(c => codes.Contains(c.StatusCode)).Sum(c => c.Count);
            }
        }

        return models;
    }

    /// <summary>
    /// A single webhook, for the detail page of the SPA.
    /// Uses the same calculation of each webhook as <see cref="GetWebhookModelsAsync"/>.
    /// </summary>
    public async Task<WebhookSettingsModel> GetWebhookModelAsync(Subscription subscription, Guid webhookId)
    {
        var models = await GetWebhookModelsAsync(subscription);

        var id = webhookId == Guid.Empty ? subscription.Id : webhookId;

        return models.FirstOrDefault(m => m.Id == id)
               ?? throw exception.Api(ErrorCodes.WebhookNotFound);
    }
    #endregion

    #region Delivery

    /// <summary>
    /// Delivers an event to a webhook, building the stored fields itself.
    /// </summary>
    public async Task DeliverEventAsync(WebhookJson webhook, WebhookModel model, WebhookEventArgs args,
                                        Guid? subscriptionId, Guid? documentId, CancellationToken ct)
    {
        // Events the webhook does not subscribe to are neither sent nor recorded.
        if (!webhook.Accepts(model.Type))
        {
            logger.LogTrace("Webhook {WebhookId} of subscription {SubscriptionId} does not receive {WebhookType} events",
                            webhook.Id, subscriptionId, model.Type);
            return;
        }

        /*
         * The identity and the date of the event are the ones of the job that built this payload - its
         * first attempt for this webhook. Every retry of the same job reuses them, and changes only Id.
         */
        var jobContext = WebhookJobContext.Current;

        // Outside a webhook job there is no context, so a fresh id, the current time and attempt 1
        // are used instead.
        var eventId = jobContext?.EventId ?? combProvider.Create();
        var occurredAt = jobContext?.CreatedAt ?? utcNow();

        var context = new EventContext(eventId, occurredAt, jobContext?.Attempt ?? 1, args?.Serialize());

        if (webhook.IsPaused)
        {
            // Paused and suspended events are still recorded, as NotSent and SuspensionActive, so
            // they show up in the summaries and can be resent later.
            await recordAsync(newDelivery(webhook, model.Type, context, subscriptionId, documentId, WebhookDeliveryOrigins.Normal, WebhookDeliveryStatus.NotSent));

            logger.LogInformation("Webhook {WebhookId} of subscription {SubscriptionId} is paused, {WebhookType} delivery skipped",
                                  webhook.Id, subscriptionId, model.Type);
            return;
        }

        // Suspension is only checked when there is a subscription, so the billing webhook is never
        // suspended.
        if (subscriptionId.HasValue && await isSuspendedAsync(subscriptionId.Value, webhook))
        {
            await recordAsync(newDelivery(webhook, model.Type, context, subscriptionId, documentId, WebhookDeliveryOrigins.Normal, WebhookDeliveryStatus.SuspensionActive));

            logger.LogInformation("Webhook {WebhookId} of subscription {SubscriptionId} reached {MaxFailuresPerHour} failures this hour, {WebhookType} delivery suspended",
                                  webhook.Id, subscriptionId, webhook.MaxFailuresPerHour, model.Type);
            return;
        }

        stamp(model, eventId, occurredAt);

        var payload = WebhookUtils.Serialize(model);
        // The blob name is built only from the event date and event id, which every retry of the
        // same job reuses. The body is stored on attempt 1, and later attempts point at that same
        // blob instead of writing it again.
        var payloadBlob = new PayloadBlob(WebhookDeliveryRepository.PayloadBlobNameFor(occurredAt, eventId), Store: context.Attempt == 1);

        var (_, sendException) = await sendAndRecordAsync(new Dispatch(webhook, model.Type, payload, payloadBlob, context,
                                                                       subscriptionId, documentId, WebhookDeliveryOrigins.Normal), ct);
        if (sendException != null)
        {
            // Rethrown after the delivery is recorded, so the calling job sees the failure.
            throw sendException;
        }
    }

    /// <summary>
    /// Numbers an event payload, without which the receivers can not tell duplicates apart.
    /// </summary>
    private static void stamp(WebhookModel model, Guid eventId, DateTimeOffset occurredAt)
    {
        model.EventId = eventId;
        model.OccurredAt = occurredAt;
        model.ApiVersion = "1";
    }

    /// <summary>
    /// Whether a webhook has reached its maximum number of failures in the current window.
    /// </summary>
    private async Task<bool> isSuspendedAsync(Guid subscriptionId, WebhookJson webhook)
    {
        var failures = await countFailuresInWindowAsync(subscriptionId, webhook);
        // MaxFailuresPerHour is non-null whenever failures is, since countFailuresInWindowAsync
        // returns null for a webhook without a limit.
        return failures != null && failures.Value >= webhook.MaxFailuresPerHour!.Value;
    }

    /// <summary>
    /// Number of failures of a webhook in its current limit window, or <c>null</c> when it is not limited.
    /// </summary>
    private async Task<int?> countFailuresInWindowAsync(Guid subscriptionId, WebhookJson webhook)
    {
        // A webhook without MaxFailuresPerHour has no hourly limit. One whose id is Guid.Empty has
        // no delivery rows to count.
        if (webhook.MaxFailuresPerHour == null || webhook.Id == Guid.Empty)
        {
            return null;
        }

        return await webhookDeliveryRepository.CountFailuresSinceAsync(subscriptionId, webhook.Id, failureWindowStart(webhook).UtcDateTime);
    }

    /// <summary>
    /// Failures older than this don't count, which lets this hour's counter be reset by setting
    /// <see cref="WebhookJson.SuspensionClearedAt"/>.
    /// </summary>
    private DateTimeOffset failureWindowStart(WebhookJson webhook)
    {
        var currentHourStart = currentHourStartUtc();

        // SuspensionClearedAt only counts while it falls inside the current hour. If it is cleared
        // at 14:20, failures from 14:00 to 14:20 stop counting. At 15:00 the hour start is later
        // again, and SuspensionClearedAt no longer matters.
        return webhook.SuspensionClearedAt != null && webhook.SuspensionClearedAt.Value > currentHourStart
            ? webhook.SuspensionClearedAt.Value
            : currentHourStart;
    }

    /// <summary>
    /// Records the date of the hour's first suspension and notifies the configured contacts of it.
    ///
    /// The conditional update makes sure that only one delivery notifies each suspension.
    /// </summary>
    private async Task notifyIfJustSuspendedAsync(Guid subscriptionId, WebhookJson webhook)
    {
        var emails = webhook.SuspensionNotificationEmails;
        if (emails == null || emails.Count == 0)
        {
            return;
        }

        try
        {
            var failuresInWindow = await countFailuresInWindowAsync(subscriptionId, webhook);
            if (failuresInWindow == null || failuresInWindow.Value < webhook.MaxFailuresPerHour!.Value)
            {
                return;
            }

            var windowStart = failureWindowStart(webhook);

            // The window start is passed to the conditional update, so that one suspension is
            // notified at most once per window. Clearing the suspension moves the window, so a new
            // suspension in the same hour is notified again.
            var recorded = await webhookRepository.MarkSuspensionNotifiedAsync(webhook.Id, utcNow().UtcDateTime, windowStart.UtcDateTime);

            // Zero rows updated means the notice was already recorded for this window, so no
            // e-mail is sent.
            if (recorded == 0)
            {
                /*
                 * Another delivery has recorded this same hour's suspension.
                 */
                return;
            }

            var organizationName = await dbContext.Subscriptions
                                                  .Where(s => s.Id == subscriptionId)
                                                  .Select(s => s.Name)
                                                  .FirstAsync();

            /* The webhook is suspended for the rest of this hour. */
            var suspendedUntil = TimeZoneInfo.ConvertTime(currentHourStartUtc().AddHours(1), businessHoursConfig.TimeZone);

            await sendAlertAsync(subscriptionId, emails, NotificationType.WebhookSuspended,
                                 () => mailFormatter.FormatWebhookSuspended(subscriptionId, organizationName, webhook.Url, webhook.MaxFailuresPerHour!.Value, suspendedUntil.ToString("HH:mm")));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error notifying the suspension of webhook {WebhookId} of subscription {SubscriptionId}",
                            webhook.Id, subscriptionId);
        }
    }

    /// <summary>
    /// Saves a webhook notification for each of the destination addresses and enqueues their delivery.
    ///
    /// Shared by the suspension notice and the unavailability alerts.
    /// </summary>
    private async Task sendAlertAsync(Guid subscriptionId, List<string> emails, NotificationType type,
                                      Func<(string Subject, string Body)> format)
    {
        List<Notification> notifications;

        using (generalConfig.GetDefaultCultureInfo().CreateContext())
        {
            var (subject, body) = format();

            notifications = await notificationRepository.CreateWebhookAlertNotificationsAsync(subscriptionId, emails, type, subject, body);
        }

        dbContext.Notifications.AddRange(notifications);
        // Saves everything pending on this context, not just the notifications. Done before
        // enqueuing, so that each job finds its row.
        await dbContext.SaveChangesAsync();

        notifications.ForEach(jobScheduler.Enqueue);
    }

    /// <summary>
    /// UTC start of the current hour.
    /// </summary>
    private DateTimeOffset currentHourStartUtc()
    {
        var now = utcNow();

        // Drops minutes and seconds: 14:37:12 becomes 14:00:00.
        return new DateTimeOffset(now.Year, now.Month, now.Day,
                                  now.Hour, 0, 0,
                                  TimeSpan.Zero);
    }

    /// <summary>
    /// Sends a sample event to a webhook, outside the persistent queue and without checking whether
    /// it is paused or suspended.
    /// </summary>
    public async Task<WebhookDelivery> TestAsync(Subscription subscription, Guid webhookId, WebhookTypes? eventType,
                                                 CancellationToken ct)
    {
        var webhook = await GetWebhookAsync(subscription, webhookId);
        // The id must match exactly. Guid.Empty does not map to the subscription-id webhook here,
        // unlike GetWebhookAsync.
        if (webhook == null || webhook.Id != webhookId)
        {
            throw exception.Api(ErrorCodes.WebhookNotFound);
        }

        var type = eventType ?? WebhookTypes.Test;

        var data = type == WebhookTypes.Test
            ? new WebhookTestModel
            {
                OrganizationId = subscription.Id,
                WebhookId = webhookId,
                Message = "Test event sent from Signer to check that this endpoint receives webhooks.",
                SentAt = utcNow()
            }
            : WebhookEventFactory.BuildSample(type, subscription);

        if (data == null)
        {
            businessService.AddModelError("EventType", $"There is no sample event of type {type}.");
            businessService.EnsureValidModel();
        }

        /* Fresh identity, never repeated by any delivery of the real queue. */
        var context = new EventContext(combProvider.Create(), utcNow(), 1, EventArgs: null);

        var model = new WebhookModel
        {
            Type = type,
            Data = data,
            IsTest = true
        };
        stamp(model, context.EventId, context.EventDate);

        var payload = WebhookUtils.Serialize(model);
        var payloadBlob = new PayloadBlob(WebhookDeliveryRepository.PayloadBlobNameFor(context.EventDate, context.EventId),
                                          Store: true);

        var (delivery, _) = await sendAndRecordAsync(new Dispatch(webhook, type, payload, payloadBlob, context,
                                                                  subscription.Id, null, WebhookDeliveryOrigins.Test), ct);
        delivery.Subscription = subscription;

        return delivery;
    }
    #endregion

    #region Bulk resend

    /// <summary>
    /// Counts the deliveries a bulk resend will repeat and hands them over to a Hangfire job.
    /// </summary>
    /// <returns>How many deliveries the job will try to resend, at most <see cref="MaxDeliveriesPerBulkResend"/>.</returns>
    public async Task<int> StartBulkResendAsync(Subscription subscription, WebhookDeliveryListParameters filters)
    {
        var requestedAt = utcNow();

        // The same instant is passed to the count and, through the job arguments, to the job's own
        // selection.
        var count = await webhookDeliveryRepository.CountResendableAsync(subscription.Id, filters, requestedAt.UtcDateTime);
        // Nothing matches, so no job is enqueued.
        if (count == 0)
        {
            return 0;
        }

        var args = new WebhookBulkResendArgs
        {
            WebhookId = filters.WebhookId,
            Status = filters.Status,
            EventType = filters.EventType,
            DocumentId = filters.DocumentId,
            From = filters.From,
            To = filters.To,
            RequestedAt = requestedAt
        };

        jobScheduler.Enqueue<IWebhookBulkResendJob>(j => j.RunAsync(subscription.Id, args, null));

        // The job resends at most MaxDeliveriesPerBulkResend, so the count reported is capped the
        // same way.
        return Math.Min(count, MaxDeliveriesPerBulkResend);
    }

    /// <summary>
    /// Resends up to <see cref="MaxDeliveriesPerBulkResend"/> of the deliveries matching a filter, in
    /// chronological order.
    ///
    /// A delivery whose webhook has meanwhile been removed, is paused or is suspended is skipped instead of
    /// being resent, so that this never bypasses the rules that regular deliveries obey.
    /// </summary>
    public async Task BulkResendAsync(Guid subscriptionId, WebhookBulkResendArgs args, CancellationToken ct = default)
    {
        var filters = new WebhookDeliveryListParameters
        {
            WebhookId = args.WebhookId,
            Status = args.Status,
            EventType = args.EventType,
            DocumentId = args.DocumentId,
            From = args.From,
            To = args.To
        };

        // Ids are selected up front, and each delivery is read again before it is resent, since it
        // may have been removed meanwhile.
        var ids = await webhookDeliveryRepository.SelectResendableIdsAsync(subscriptionId, filters, args.RequestedAt.UtcDateTime, MaxDeliveriesPerBulkResend);
        var stoppedWebhooks = new HashSet<Guid?>();
        var resent = 0;

        foreach (var id in ids)
        {
            ct.ThrowIfCancellationRequested();

            var original = await webhookDeliveryRepository.SelectBySubscriptionAsync(subscriptionId, id);

            // A webhook stopped earlier in this run gets no further attempts. Billing deliveries
            // all share the null key.
            if (original == null || stoppedWebhooks.Contains(original.WebhookId))
            {
                continue;
            }

            try
            {
                var current = await getDeliveryWebhookAsync(original)
                              ?? throw exception.Api(ErrorCodes.WebhookNotFound);
                if (current.IsPaused ||
                    original.SubscriptionId != null && await isSuspendedAsync(original.SubscriptionId.Value, current))
                {
                    stoppedWebhooks.Add(original.WebhookId);
                    logger.LogInformation("Bulk resend of subscription {SubscriptionId} skipped webhook {WebhookId}, which is paused or suspended",
                                          subscriptionId, original.WebhookId);
                    continue;
                }

                var resend = await resendAsync(original, current, ct);
                if (resend.Status == WebhookDeliveryStatus.Succeeded)
                {
                    resent++;
                }
                else
                {
                    /* A failing receiver - or a suspended webhook - gets no more attempts. */
                    stoppedWebhooks.Add(original.WebhookId);

                    logger.LogInformation("Bulk resend of subscription {SubscriptionId} stopped for webhook {WebhookId} after a failed delivery",
                                          subscriptionId, original.WebhookId);
                }
            }
            catch (ApiException ex) when (ex.ErrorCode == ErrorCodes.WebhookNotFound)
            {
                stoppedWebhooks.Add(original.WebhookId);
                logger.LogInformation(ex, "Bulk resend of subscription {SubscriptionId} skipped webhook {WebhookId}, which no longer exists",
                                      subscriptionId, original.WebhookId);
            }
            catch (ApiException ex) when (ex.ErrorCode == ErrorCodes.WebhookPayloadNotAvailable)
            {
                /* The payload of a legacy delivery is gone: only this delivery is affected. */
                logger.LogInformation(ex, "Bulk resend of subscription {SubscriptionId} skipped delivery {DeliveryId}, whose content is no longer available",
                                      subscriptionId, original.Id);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                stoppedWebhooks.Add(original.WebhookId);

                logger.LogError(ex, "Bulk resend of subscription {SubscriptionId} stopped for webhook {WebhookId} after an error resending delivery {DeliveryId}",
                                subscriptionId, original.WebhookId, original.Id);
            }
        }

        logger.LogInformation("Bulk resend of subscription {SubscriptionId} resent {ResentCount} of {SelectedCount} deliveries",
                              subscriptionId, resent, ids.Count);
    }

    /// <summary>
    /// Repeats a delivery with the same id and date of event as the original.
    ///
    /// Uses the stored payload when there is one, which is the exact body that was sent. Deliveries of
    /// events recorded before their payloads were stored have none, so the payload is built again from the
    /// fields of the event that were stored.
    /// </summary>
    public async Task<WebhookDelivery> ResendAsync(WebhookDelivery original, CancellationToken ct)
    {
        var webhook = await getDeliveryWebhookAsync(original)
                      ?? throw exception.Api(ErrorCodes.WebhookNotFound);

        return await resendAsync(original, webhook, ct);
    }

    private async Task<WebhookDelivery> resendAsync(WebhookDelivery original, WebhookJson webhook, CancellationToken ct)
    {
        // Same event id and date as the original, so a receiver can recognise the resend. The
        // attempt number starts again at 1.
        var context = new EventContext(original.EventId, original.EventDate, Attempt: 1, original.EventArgs);

        var content = await webhookDeliveryRepository.GetContentAsync(original.PayloadBlobName);

        PayloadBlob payloadBlob;

        if (content == null)
        {
            var rebuilt = await rebuildAsync(original, ct);
            if (rebuilt == null)
            {
                throw exception.Api(ErrorCodes.WebhookPayloadNotAvailable);
            }

            stamp(rebuilt, original.EventId, original.EventDate);

            content = WebhookUtils.Serialize(rebuilt);
            // The original has no stored body, so the rebuilt one gets a blob name of its own. It
            // keeps the original event id and date so that receivers can match it with the first
            // delivery.
            payloadBlob = new PayloadBlob(WebhookDeliveryRepository.PayloadBlobNameFor(utcNow(), combProvider.Create()),
                                          Store: true);
        }
        else
        {
            /* The stored payload travels exactly as it was sent. */
            payloadBlob = new PayloadBlob(original.PayloadBlobName, Store: false);
        }

        var (resend, _) = await sendAndRecordAsync(new Dispatch(webhook, original.EventType, content, payloadBlob, context,
                                                                original.SubscriptionId, original.DocumentId,
                                                                WebhookDeliveryOrigins.Bulk,
                                                                ResentFromId: original.Id), ct);
        resend.Subscription = original.Subscription;

        return resend;
    }

    private async Task<WebhookModel> rebuildAsync(WebhookDelivery delivery, CancellationToken ct)
    {
        var args = WebhookEventArgs.Deserialize(delivery.EventArgs);
        if (args == null)
        {
            return null;
        }

        try
        {
            return await serviceProvider.GetRequiredService<WebhookEventFactory>().BuildAsync(args, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Could not build the payload of delivery {DeliveryId} again", delivery.Id);
            return null;
        }
    }

    private async Task<WebhookJson> getDeliveryWebhookAsync(WebhookDelivery delivery)
    {
        if (delivery.SubscriptionId == null)
        {
            // Deliveries without a subscription belong to the billing webhook, which is read from
            // the global setting.
            var billingStorageId = await settingService.GetValueAsync(Constants.Settings.BillingWebhookSettingsJsonStorageId);

            // The billing webhook is kept as the settings' own Url/AuthType/Token.
            var billing = await GetWebhookSettingsAsync(billingStorageId);
            return billing == null ? null : new WebhookJson { Url = billing.Url, AuthType = billing.AuthType, Token = billing.Token };
        }

        var webhook = await GetWebhookAsync(delivery.Subscription, delivery.WebhookId);

        /* A destination that was removed from a subscription must not silently receive a resend. */
        return delivery.WebhookId != null && webhook?.Id != delivery.WebhookId ? null : webhook;
    }

    private WebhookDelivery newDelivery(WebhookJson webhook, WebhookTypes type,
                                        EventContext context,
                                        Guid? subscriptionId, Guid? documentId,
                                        WebhookDeliveryOrigins origin, WebhookDeliveryStatus status)
    {
        return new WebhookDelivery
        {
            Id = combProvider.Create(),
            SubscriptionId = subscriptionId,
            WebhookId = webhook.Id == Guid.Empty ? null : webhook.Id,
            WebhookUrl = truncate(webhook.Url, WebhookDelivery.MaxUrlLength),
            EventType = type,
            DocumentId = documentId,
            Origin = origin,
            Status = status,
            EventId = context.EventId,
            EventDate = context.EventDate,
            EventArgs = context.EventArgs?.Length <= WebhookDelivery.MaxEventArgsLength ? context.EventArgs : null,
            Date = utcNow()
        };
    }
    #endregion

    #region Webhooks Utils

    /// <summary>
    /// Identity of an event, shared by every attempt to deliver it, and the data of the attempt itself.
    /// </summary>
    private sealed record EventContext(Guid EventId, DateTimeOffset EventDate, int Attempt, string EventArgs);

    /// <summary>
    /// Where to save the exact body that is going to be sent.
    /// </summary>
    private sealed record PayloadBlob(string Name, bool Store);

    /// <summary>
    /// Everything <see cref="sendAndRecordAsync"/> needs to deliver an attempt - its own identity and date,
    /// the event's one, and where to keep the content.
    /// </summary>
    private sealed record Dispatch(WebhookJson Webhook, WebhookTypes Type, string Payload, PayloadBlob PayloadBlob, EventContext Context,
                                   Guid? SubscriptionId, Guid? DocumentId, WebhookDeliveryOrigins Origin,
                                   Guid? ResentFromId = null);

    /// <summary>
    /// Sends a delivery and records it, storing the response body out of the table.
    /// </summary>
    /// <returns>The recorded delivery and the failure that interrupted it, or <c>null</c> when it succeeded.</returns>
    private async Task<(WebhookDelivery Delivery, Exception SendException)> sendAndRecordAsync(Dispatch dispatch, CancellationToken ct = default)
    {
        var (webhook, type, payload, payloadBlob, context, subscriptionId, documentId, origin, resentFromId) = dispatch;

        var delivery = newDelivery(webhook, type, context, subscriptionId, documentId, origin, WebhookDeliveryStatus.Failed);
        delivery.ResentFromId = resentFromId;
        delivery.Payload = payload;
        delivery.PayloadBlobName = payloadBlob.Name;

        Exception sendException = null;
        var stopwatch = Stopwatch.StartNew();

        // The delivery starts as Failed and only becomes Succeeded on a successful response.
        // Exceptions not matched by isDeliveryFailure, including cancellation of ct, propagate,
        // and then nothing is recorded.
        try
        {
            var result = await webhookSender.SendAsync(
                webhook, type, payload,
                new WebhookSendOptions
                {
                    EventId = context.EventId,
                    Attempt = context.Attempt,
                    Timeout = webhook.TimeoutSeconds == null
                                  ? WebhookSender.LegacyTimeout
                                  : TimeSpan.FromSeconds(webhook.TimeoutSeconds.Value)
                }
                , ct);


            delivery.HttpStatusCode = (int)result.StatusCode;
            delivery.ResponseBody = truncate(result.ResponseContent, WebhookDelivery.MaxResponseBodyLength);
            // Truncated either by the sender or by the 8192-character cut here.
            delivery.IsResponseTruncated = result.IsResponseTruncated || result.ResponseContent?.Length > WebhookDelivery.MaxResponseBodyLength;

            if (result.IsSuccess)
            {
                delivery.Status = WebhookDeliveryStatus.Succeeded;
            }
            else
            {
                delivery.ErrorMessage = truncate($"{(int)result.StatusCode} {result.ReasonPhrase}", WebhookDelivery.MaxErrorMessageLength);

                sendException = new WebhookDeliveryException(webhook.Id, webhook.Url, result.StatusCode, result.ReasonPhrase,
                                                             string.IsNullOrEmpty(result.ResponseContent) ? "<Empty>" : result.ResponseContent);
            }
        }
        catch (Exception ex) when (isDeliveryFailure(ex, ct))
        {
            delivery.ErrorMessage = truncate(ex.Message, WebhookDelivery.MaxErrorMessageLength);
            sendException = ex;
        }

        delivery.DurationMilliseconds = (int)stopwatch.ElapsedMilliseconds;

        if (!string.IsNullOrEmpty(delivery.ResponseBody))
        {
            // Only a non-empty response body gets a blob.
            delivery.ResponseBlobName = WebhookDeliveryRepository.ResponseBlobNameFor(delivery.Date, delivery.Id);
        }

        await recordAsync(delivery, payloadBlob.Store ? payload : null);

        // Only organization webhooks with an id are tracked. The billing webhook has neither a
        // subscription nor an id.
        if (subscriptionId != null && delivery.WebhookId != null)
        {
            await trackAvailabilityAsync(webhook, delivery.Status, origin);
        }

        if (delivery.Status == WebhookDeliveryStatus.Failed && subscriptionId != null)
        {
            await notifyIfJustSuspendedAsync(subscriptionId.Value, webhook);
        }

        return (delivery, sendException);
    }

    /// <summary>
    /// Transport failures that are recorded as a failed delivery, instead of interrupting the job.
    /// </summary>
    private static bool isDeliveryFailure(Exception ex, CancellationToken ct)
    {
        return ex is HttpRequestException
               || ex is InvalidOperationException
               || ex is UriFormatException
               || ex is TaskCanceledException && !ct.IsCancellationRequested;
    }

    /// <summary>
    /// Records a delivery, along with its content on Storage.
    /// </summary>
    private async Task recordAsync(WebhookDelivery delivery, string payloadToStore = null)
    {
        try
        {
            await webhookDeliveryRepository.AddAsync(delivery);
            // The delivery is detached whether the insert succeeds or not, so it never stays
            // tracked by the shared context. Later SaveChangesAsync calls on that context then
            // leave it alone.
            dbContext.Entry(delivery).State = EntityState.Detached;
        }
        catch (Exception ex)
        {
            dbContext.Entry(delivery).State = EntityState.Detached;
            logger.LogError(ex, "Error recording delivery of webhook {WebhookId} for subscription {SubscriptionId}",
                            delivery.WebhookId, delivery.SubscriptionId);
            return;
        }

        // Content is only written once the row exists. A failure here is logged and keeps the row,
        // which then names a blob that may be missing.
        try
        {
            if (payloadToStore != null)
            {
                await webhookDeliveryRepository.PutContentAsync(delivery.PayloadBlobName, payloadToStore);
            }

            if (delivery.ResponseBlobName != null)
            {
                await webhookDeliveryRepository.PutContentAsync(delivery.ResponseBlobName, delivery.ResponseBody);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error storing the content of delivery {DeliveryId} of webhook {WebhookId}",
                            delivery.Id, delivery.WebhookId);
        }
    }

    /// <summary>
    /// Marks a webhook as unavailable on a failed delivery - which is never the case for tests - and as
    /// available again on a succeeded one.
    /// </summary>
    private async Task trackAvailabilityAsync(WebhookJson webhook, WebhookDeliveryStatus status, WebhookDeliveryOrigins origin)
    {
        try
        {
            if (status == WebhookDeliveryStatus.Failed && origin != WebhookDeliveryOrigins.Test)
            {
                // Only the first failure sets the start of the episode. Later failures keep the
                // original date, which the alert levels measure from.
                if (webhook.UnavailableSince == null)
                {
                    await webhookRepository.MarkUnavailableSinceAsync(webhook.Id, utcNow().UtcDateTime);
                }
            }
            else if (status == WebhookDeliveryStatus.Succeeded && webhook.UnavailableSince != null)
            {
                await webhookRepository.MarkAvailableAsync(webhook.Id);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error tracking the availability of webhook {WebhookId}", webhook.Id);
        }
    }

    private static string truncate(string value, int maxLength)
    {
        // Null and empty strings come back unchanged.
        if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
        {
            return value;
        }

        return value[..maxLength];
    }

    /// <summary>
    /// Alerts the contacts of the webhooks that have been unavailable for long enough, escalating the alert
    /// as the unavailability goes on, and pausing the webhook once it has lasted two days.
    /// </summary>
    public async Task SendUnavailabilityAlertsAsync(CancellationToken ct = default)
    {
        var now = utcNow();

        // Only webhooks unavailable for at least FirstUnavailabilityAlert are candidates.
        var boundary = now - FirstUnavailabilityAlert;

        var webhooks = await webhookRepository.SelectUnavailableForAlertAsync(boundary.UtcDateTime);

        foreach (var webhook in webhooks)
        {
            ct.ThrowIfCancellationRequested();

            // Levels are compared with <=, so this relies on the enum values rising as the alert
            // escalates. A webhook is alerted once per level reached. A run that finds no higher
            // level skips it.
            var level = await alertLevelFor(webhook, now - webhook.UnavailableSince!.Value);
            if (level <= webhook.UnavailabilityAlertLevel)
            {
                continue;
            }

            /*
             * Recorded before notifying, so that a failure while sending still leaves the level recorded
             * and the webhook isn't alerted on again.
             */
            webhook.UnavailabilityAlertLevel = level;

            var paused = level == WebhookUnavailabilityAlertLevel.PausedAfterTwoDays;
            if (paused)
            {
                webhook.IsPaused = true;
            }

            // Saved per webhook, so the levels already recorded survive a cancellation later in
            // the loop.
            await dbContext.SaveChangesAsync(ct);

            logger.LogInformation("Webhook {WebhookId} of subscription {SubscriptionId} unavailable since {UnavailableSince}: alert {AlertLevel} sent{Paused}",
                                  webhook.Id, webhook.SubscriptionId, webhook.UnavailableSince, level, paused ? ", webhook paused" : "");

            try
            {
                var since = TimeZoneInfo.ConvertTime(webhook.UnavailableSince.Value, businessHoursConfig.TimeZone);
                // Rounded down: 49.9 hours of unavailability reads as 49.
                var hours = (int)Math.Floor((now - webhook.UnavailableSince.Value).TotalHours);

                await sendAlertAsync(webhook.SubscriptionId, webhook.SuspensionNotificationEmails, NotificationType.WebhookUnavailable,
                                     () => mailFormatter.FormatWebhookUnavailable(webhook.SubscriptionId, webhook.Subscription.Name, webhook.Url,
                                                                                  hours, since.ToString("g", CultureInfo.CurrentCulture), paused));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error notifying the unavailability of webhook {WebhookId} of subscription {SubscriptionId}",
                                webhook.Id, webhook.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// The alert level a webhook has reached after being unavailable for the given time.
    /// </summary>
    private async Task<WebhookUnavailabilityAlertLevel> alertLevelFor(Webhook webhook, TimeSpan unavailableFor)
    {
        if (unavailableFor < SecondUnavailabilityAlert)
        {
            return WebhookUnavailabilityAlertLevel.EightHours;
        }

        if (unavailableFor < UnavailabilityPause)
        {
            return WebhookUnavailabilityAlertLevel.OneDay;
        }

        var failedEvents = await webhookDeliveryRepository.CountFailedEventsSinceAsync(webhook.Id, webhook.UnavailableSince!.Value.UtcDateTime);

        // After two days a webhook is only paused once at least MinimumFailedEventsBeforePause
        // distinct events have failed since it became unavailable.
        return failedEvents >= MinimumFailedEventsBeforePause
            ? WebhookUnavailabilityAlertLevel.PausedAfterTwoDays
            : WebhookUnavailabilityAlertLevel.TwoDaysWithoutPausing;
    }

    private async Task saveWebhookChangesAsync(Subscription subscription)
    {
        // The entity event is only written when an agent is acting.
        if (businessService.CurrentAgent != null)
        {
            var agent = businessService.CurrentAgent;
            businessService.AddEntityEvent(EventTypes.AlteracaoConfigWebhookOrganizacao, EntityTypes.Organization, subscription.Id, new Spa.Engine.SubscriptionSpecifier(subscription.Id), $"Integrations updated by {agent.Name} (Id = {agent.Id})");
        }

        await dbContext.SaveChangesAsync();
    }
    #endregion

    #region DocumentsDelete

    public async Task ProcessDeletedDocumentWebhookAsync(List<Guid> docIds, DocumentsDeletedAction action,
                                                         Subscription subscription)
    {
        // The cheap check avoids loading the webhooks when there can be none.
        if (!docIds.Any() || !await HasWebhooksAsync(subscription))
        {
            return;
        }

        var webhooks = await GetWebhooksAsync(subscription);

        if (!webhooks.Any())
        {
            return;
        }

        // The ids are saved once, and every webhook's job reads the same blob.
        var jobArgsBlobStorageId = await jsonService.SaveMultipleDocumentsJobArgumentsAsync(docIds);

        foreach (var webhook in webhooks.Where(w => w.Accepts(WebhookTypes.DocumentsDeleted)))
        {
            jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentDeletedAsync(jobArgsBlobStorageId, subscription.Id, webhook.Id, action, null));
        }
    }
    #endregion
}
