/*
 * Manages webhook settings, stored as a JSON settings document whose storage Id is kept on the
 * subscription, or in an application setting for billing. Reads go through
 * GetWebhookSettingsAsync, which can turn the older version "1" single-webhook shape into a list.
 * Add, update and delete load that migrated list, change it, and persist it through
 * saveWebhookAsync. That method writes the JSON, records an entity event when there is a current
 * agent, and saves the database context. All three changes are refused when the subscription has
 * an owner. Deleted-document notifications store the document Ids once and enqueue one job per
 * webhook.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using RT.Comb;

namespace Melsano.Signer.Site.Business;

public class WebhookService
{
    private readonly ExceptionBuilder exception;
    private readonly SettingService settingService;
    private readonly Entities.AppDbContext dbContext;
    private readonly BusinessService businessService;
    private readonly JsonService jsonService;
    private readonly ICombProvider combProvider;
    private readonly ModelConverter mc;
    private readonly IJobScheduler jobScheduler;
    private readonly AppGeneralConfig appGeneralConfig;

    public WebhookService(ExceptionBuilder exception, SettingService settingService, Entities.AppDbContext dbContext, BusinessService businessService, JsonService jsonService, ICombProvider combProvider, ModelConverter mc, IOptions<AppGeneralConfig> appGeneralConfig, IJobScheduler jobScheduler)
    {
        this.exception = exception;
        this.settingService = settingService;
        this.dbContext = dbContext;
        this.businessService = businessService;
        this.jsonService = jsonService;
        this.combProvider = combProvider;
        this.mc = mc;
        this.jobScheduler = jobScheduler;
        // The options value is read once, at construction.
        this.appGeneralConfig = appGeneralConfig.Value;
    }

    public async Task<List<WebhookJson>> GetWebhooksAsync(Entities.Subscription subscription)
    {
        var json = await this.GetWebhookSettingsAsync(subscription);

        // A subscription without a storage Id yields an empty list, never null.
        if (json == null)
            return new List<WebhookJson>();

        // Version "1" settings are read without migrating and exposed as a single entry built from
        // the top-level auth type, token and URL; no Id is assigned to it here.
        if (json.Version == "1")
        {
            return new List<WebhookJson>
            {
                new WebhookJson
                {
                    AuthType = json.AuthType,
                    Token = json.Token,
                    Url = json.Url
                }
            };
        }

        // SqlGuid compares bytes in SQL Server's order, with the last six bytes most significant,
        // not in the order used by Guid's own comparison.
        return json.Webhooks.OrderBy(w => new System.Data.SqlTypes.SqlGuid(w.Id)).ToList();
    }

    public async Task<WebhookJson> GetWebhookAsync(Entities.Subscription subscription, Guid? webhookId)
    {
        var webhooks = await this.GetWebhooksAsync(subscription);

        // With an Id, the result is the matching webhook or null. Without one, it is the first
        // webhook in the sorted order, or null when there are none.
        if (webhookId.HasValue)
            return webhooks.Find(w => w.Id == webhookId);

        return webhooks?.Any() == true ? webhooks.First() : null;
    }

    /// <summary>
    /// Retrieves the Integrations Settings JSON for a subscription.
    /// </summary>
    /// <param name="subscription">The subscription from where to obtain the Integrations Settings.</param>
    /// <returns>The Integrations Settings.</returns>
    public async Task<WebhookSettingsJson> GetWebhookSettingsAsync(Entities.Subscription subscription)
    {
        // No migration is requested here, so callers may receive a version "1" document as stored.
        var result = await this.GetWebhookSettingsAsync(subscription.WebhookSettingsJsonStorageId);

        return result;
    }

    /// <summary>
    /// Retrieves the Integrations Settings JSON stored under a storage Id.
    /// </summary>
    /// <param name="storageId">Storage Id from where to obtain the Integrations Settings.</param>
    /// <param name="migrateToLatestVersion">Whether to convert version 1 settings to the latest version.</param>
    /// <returns>The Integrations Settings.</returns>
    public async Task<WebhookSettingsJson> GetWebhookSettingsAsync(string storageId, bool migrateToLatestVersion = false)
    {
        // A null or empty storage Id returns null without touching storage.
        if (string.IsNullOrEmpty(storageId))
            return null;

        var json = await this.jsonService.GetSettingsModelAsync<WebhookSettingsJson>(storageId);

        // Version "1" keeps one webhook in top-level fields. Migration builds a new settings
        // object whose Webhooks list holds that webhook, or nothing when its URL is empty. The
        // result is only returned, not saved; it reaches storage when the caller saves.
        if (migrateToLatestVersion && json.Version == "1")
        {
            var newWebhookJson = new WebhookSettingsJson();
            if (!string.IsNullOrEmpty(json.Url))
            {
                newWebhookJson.Webhooks.Add(new WebhookJson
                {
                    Url = json.Url,
                    AuthType = json.AuthType,
                    Token = json.Token
                });
            }

            json = newWebhookJson;
        }

        return json;
    }

    /// <summary>
    /// Saves the Integrations Settings JSON for a subscription.
    /// </summary>
    /// <param name="storageId">Storage Id where to save the JSON.</param>
    /// <param name="webhookSettings">The Integrations Settings.</param>
    private async Task saveWebhookJsonAsync(string storageId, WebhookSettingsJson webhookSettings)
    {
        // Overwrites whatever JSON is stored under the given storage Id.
        await this.jsonService.UpdateSettingsAsync(storageId, webhookSettings);
    }

    public async Task UpdateBillingIntegrationsAsync(Melsano.Signer.Api.Billing.BillingIntegrationsModel request)
    {
        // The old blob Id is remembered so it can be deleted only after the database save
        // succeeds.
        string fileToDelete = null;

        if (request.Webhook.Enabled)
            this.ValidateIntegrations(request.Webhook, "Webhook");

        // Retrieve Webhook settings
        var webhookSetting = Settings.BillingWebhookSettingsJsonStorageId;
        var storageId = await this.settingService.GetValueAsync(webhookSetting);

        // Webhook Settings
        if (!request.Webhook.Enabled)
        {
            fileToDelete = storageId;
            await this.settingService.SetSettingAsync(webhookSetting, null);
        }
        else
        {
            // An existing storage Id is reused, so re-enabling or editing overwrites the same
            // blob; a new GUID is created only on first enable.
            storageId = storageId ?? Guid.NewGuid().ToString();

            await this.saveWebhookJsonAsync(storageId, new WebhookSettingsJson(request.Webhook));
            await this.settingService.SetSettingAsync(webhookSetting, storageId);
        }

        // Add billing integrations update event
        this.businessService.AddEntityEvent(EventTypes.UpdateBillingIntegrations, EntityTypes.Subscription, SubscriptionSpecifier.Root.Specifier, SubscriptionSpecifier.Root);

        await this.dbContext.SaveChangesAsync();

        if (fileToDelete != null)
            jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.Settings, fileToDelete, JobCancellationToken.Null));
    }

    public void ValidateIntegrations(WebhookSettingsData webhook, string prefix = "")
    {
        // A prefix scopes error keys to a nested field, for example "Webhook" gives "Webhook.Url".
        if (!string.IsNullOrEmpty(prefix))
            prefix += ".";

        if (string.IsNullOrEmpty(webhook.Url))
            this.businessService.AddModelError($"{prefix}Url", "The URL is required.");

        // A token is required for every auth type except None.
        if (webhook.AuthType != WebhookAuthenticationTypes.None && string.IsNullOrEmpty(webhook.Token))
            this.businessService.AddModelError($"{prefix}Token", "The token is required.");

        // Both checks record errors before this call, so a request missing both URL and token
        // reports both at once.
        this.businessService.EnsureValidModel();
    }

    public async Task<Api.WebhookSettingsModel> AddWebhookAsync(Entities.Subscription subscription, WebhookSettingsData request)
    {
        // An owned (locked) subscription cannot change its webhooks; delete and update apply the
        // same check.
        if (subscription.OwnerId != null) throw this.exception.Api(ErrorCodes.LockedOrganizationAction);

        ValidateIntegrations(request);

        var storageId = subscription.WebhookSettingsJsonStorageId;

        var newWebhook = new WebhookJson()
        {
            Id = combProvider.Create(),
            Url = request.Url,
            AuthType = request.AuthType,
            Token = request.Token
        };

        WebhookSettingsJson json;

        // Existing settings are loaded with migration, so a version "1" document becomes a list
        // before the new webhook is appended.
        if (!string.IsNullOrEmpty(storageId))
        {
            json = await this.GetWebhookSettingsAsync(storageId, true);
            json.Webhooks.Add(newWebhook);
        }
        else
        {
            storageId = Guid.NewGuid().ToString();
            // The new storage Id is set on the subscription entity and reaches the database
            // through the SaveChangesAsync in saveWebhookAsync, if dbContext tracks the
            // subscription.
            subscription.WebhookSettingsJsonStorageId = storageId;

            json = new WebhookSettingsJson
            {
                Webhooks = new List<WebhookJson>
                {
                    newWebhook
                }
            };
        }

        // The count already includes the new webhook, so the limit is inclusive. With a maximum of
        // 5, a sixth webhook makes 6 > 5 and throws before anything is saved.
        if (json.Webhooks.Count > appGeneralConfig.MaxWebhooksPerOrganization)
            throw this.exception.Api(ErrorCodes.TooManyWebhooks);

        await saveWebhookAsync(subscription, storageId, json);

        return mc.ToModel(newWebhook);
    }

    public async Task DeleteWebhookAsync(Entities.Subscription subscription, Guid webhookId)
    {
        if (subscription.OwnerId != null) throw this.exception.Api(ErrorCodes.LockedOrganizationAction);

        if (subscription.WebhookSettingsJsonStorageId == null)
            throw this.exception.Api(ErrorCodes.NoWebhooksOnSubscription);

        var json = await this.GetWebhookSettingsAsync(subscription.WebhookSettingsJsonStorageId, true);
        // An Id that matches no webhook in the migrated list throws WebhookNotFound.
        var webhook = json.Webhooks.Find(w => w.Id == webhookId) ?? throw this.exception.Api(ErrorCodes.WebhookNotFound);

        json.Webhooks.Remove(webhook);

        // The settings are saved even when the list becomes empty; the storage Id stays on the
        // subscription.
        await saveWebhookAsync(subscription, subscription.WebhookSettingsJsonStorageId, json);
    }

    public async Task UpdateWebhookAsync(Entities.Subscription subscription, Guid webhookId, WebhookSettingsData request)
    {
        if (subscription.OwnerId != null) throw this.exception.Api(ErrorCodes.LockedOrganizationAction);

        ValidateIntegrations(request);

        var storageId = subscription.WebhookSettingsJsonStorageId;

        bool hasWebhookId = !string.IsNullOrEmpty(storageId);

        if (!hasWebhookId)
            throw this.exception.Api(ErrorCodes.NoWebhooksOnSubscription);

        var json = await this.GetWebhookSettingsAsync(storageId, true);
        var webhook = json.Webhooks.Find(w => w.Id == webhookId) ?? throw this.exception.Api(ErrorCodes.WebhookNotFound);

        // URL, auth type and token are replaced as a whole, so a request that omits the token
        // clears it unless the auth type is None (validation rejects that).
        webhook.Url = request.Url;
        webhook.AuthType = request.AuthType;
        webhook.Token = request.Token;

        await saveWebhookAsync(subscription, storageId, json);
    }

    /// <summary>
    /// The JSON is written before the database save, so a failing SaveChangesAsync leaves the new
    /// JSON in storage without the event.
    /// </summary>
    private async Task saveWebhookAsync(Entities.Subscription subscription, string storageId, WebhookSettingsJson settings)
    {
        await this.saveWebhookJsonAsync(storageId, settings);

        var agent = this.businessService.CurrentAgent;
        // Changes made without a current agent are saved without an UpdateIntegrations event.
        if (agent is not null)
            this.businessService.AddEntityEvent(EventTypes.UpdateIntegrations, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id), $"Integrations updated by {agent.Name} (Id = {agent.Id})");

        await this.dbContext.SaveChangesAsync();
    }

    public async Task ProcessDeletedDocumentWebhookAsync(List<Guid> docIds, Melsano.Signer.Api.Webhooks.DocumentsDeletedAction action, Entities.Subscription subscription)
    {
        // This returns early only when there are no Ids and no settings. Otherwise the webhook
        // list decides, so an empty Id list with configured webhooks still queues jobs.
        if (!docIds.Any() && string.IsNullOrEmpty(subscription.WebhookSettingsJsonStorageId)) return;

        List<WebhookJson> webhooks = await GetWebhooksAsync(subscription);

        if (!webhooks.Any()) return;

        // The Id list is stored once, and each job receives only that storage Id instead of the
        // whole list.
        string jobArgsBlobStorageId = await this.jsonService.SaveMultipleDocumentsJobArgumentsAsync(docIds);

        foreach (var webhook in webhooks)
            jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentDeletedAsync(jobArgsBlobStorageId, subscription.Id, webhook.Id, action, JobCancellationToken.Null));
    }
}
