/*
 * Reads and writes settings stored as text in Setting rows, each scoped by key plus an optional
 * agent id and subscription id, and turns them back into typed values through a SettingKey's
 * default. Every write goes through setSettingAsync, which inserts or updates a row on the shared
 * AppDbContext and queues an entity event through BusinessService. Only UpdateGeneralSettingsAsync
 * saves, so other callers of SetSettingAsync must call SaveChangesAsync themselves. Reads either
 * query one key or load a batch of keys once and pick from that list. Organization-level values
 * come from a JSON document whose storage id is itself a subscription setting, and they take
 * precedence over instance settings or configuration.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public class SettingService
    {
        private readonly BusinessService businessService;
        private readonly SettingRepository settingRepository;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly AppDbContext dbContext;
        private readonly JsonService jsonService;
        private readonly IOptions<CentralizedLinkConfig> centralizedLinkConfig;

        public SettingService(
            BusinessService businessService,
            SettingRepository settingRepository,
            IOptions<GeneralConfig> generalConfig,
            AppDbContext dbContext,
            JsonService jsonService,
            IOptions<CentralizedLinkConfig> centralizedLinkConfig)
        {
            this.centralizedLinkConfig = centralizedLinkConfig;
            this.businessService = businessService;
            this.settingRepository = settingRepository;
            this.generalConfig = generalConfig;
            this.dbContext = dbContext;
            this.jsonService = jsonService;
        }

        /// <summary>
        /// Writes only the flags that carry a value, so a null field leaves its stored setting as
        /// it is. Each SetSettingAsync call stages a row and an event on the shared context, and
        /// the single save at the end persists all of them together.
        /// </summary>
        public async Task UpdateGeneralSettingsAsync(GeneralSettings generalSettings)
        {

            if (generalSettings.RequireAcceptTermsOfUse.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.RequireAcceptTermsOfUse, generalSettings.RequireAcceptTermsOfUse.Value);

            if (generalSettings.VisualRepresentationShowIssuer.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowIssuer, generalSettings.VisualRepresentationShowIssuer.Value);

            if (generalSettings.VisualRepresentationShowSigningDate.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSigningDate, generalSettings.VisualRepresentationShowSigningDate.Value);

            if (generalSettings.VisualRepresentationShowCompanyInformation.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowCompanyInformation, generalSettings.VisualRepresentationShowCompanyInformation.Value);

            if (generalSettings.VisualRepresentationShowTitle.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowTitle, generalSettings.VisualRepresentationShowTitle.Value);

            if (generalSettings.VisualRepresentationOmitCompanyOwnerInformation.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation, generalSettings.VisualRepresentationOmitCompanyOwnerInformation.Value);

            if (generalSettings.VisualRepresentationShowSignerIdentifier.HasValue)
                await SetSettingAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSignerIdentifier, generalSettings.VisualRepresentationShowSignerIdentifier.Value);

            // Without this save, the staged inserts, updates and events stay only in the change
            // tracker.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Queries one row for this key and scope, then converts it. A missing row or a null value
        /// gives the key's default rather than an error.
        /// </summary>
        public async Task<T> GetValueAsync<T>(SettingKey<T> key, Guid? agentId = null, Guid? subscriptionId = null)
        {
            var setting = await settingRepository.SelectByKeyAsync(key.Key, agentId, subscriptionId);
            return getValue(setting, key.DefaultValue);
        }

        /// <summary>
        /// Picks from rows the caller has already loaded, so several keys cost one query. Only the
        /// key is compared, so the caller's query decides which agent and subscription scope the
        /// list holds.
        /// </summary>
        public T GetValue<T>(List<Setting> settings, SettingKey<T> key)
        {
            var setting = settings.FirstOrDefault(s => s.Key == key.Key);
            return getValue(setting, key.DefaultValue);
        }

        /// <summary>
        /// Enums are parsed from their stored name, and every other type goes through
        /// Convert.ChangeType. Text that does not parse throws instead of falling back to the
        /// default; for example, "abc" for a bool key throws a FormatException.
        /// </summary>
        private T getValue<T>(Setting? setting, T defaultValue)
        {
            if (setting == null || setting.Value == null)
            {
                return defaultValue;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), setting.Value);
            }
            // Convert.ChangeType cannot target Nullable<T> directly, so a bool? key is converted
            // to bool. For example, the text "True" becomes true and is then boxed back into
            // bool?.
            var conversionType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(setting.Value, conversionType);
        }

        /// <summary>
        /// Stores the value's ToString() text, so an enum is stored by its name and a bool as
        /// "True" or "False", which is what getValue parses back. A null value stores null, which
        /// later reads back as the key's default. Nothing is saved here.
        /// </summary>
        public async Task SetSettingAsync<T>(SettingKey<T> key, T? value, Guid? agentId = null, Guid? subscriptionId = null, bool forceSet = false)
        {
            if (value == null)
                await setSettingAsync(key.Key, null, agentId, subscriptionId, forceSet);
            else
               await setSettingAsync(key.Key, value.ToString(), agentId, subscriptionId, forceSet);
        }

        /// <summary>
        /// Looks up the row for the exact key, agent and subscription. A missing row is inserted,
        /// and an existing row is updated only when its text differs or forceSet is true. Both
        /// paths queue an event, while an unchanged value without forceSet does nothing and queues
        /// no event.
        /// </summary>
        private async Task setSettingAsync(string key, string? value, Guid? agentId = null, Guid? subscriptionId = null, bool forceSet = false)
        {
            var setting = await settingRepository.SelectByKeyAsync(key, agentId, subscriptionId);
            // Events for a subscription-scoped setting are tagged with that subscription; all
            // other events go under the root specifier.
            var specifier = subscriptionId.HasValue ? SubscriptionSpecifier.FromDbSubscriptionId(subscriptionId) : SubscriptionSpecifier.Root;
            if (setting == null)
            {
                setting = new Setting
                {
                    Id = Guid.NewGuid(),
                    Key = key,
                    Value = value,
                    AgentId = agentId,
                    SubscriptionId = subscriptionId
                };

                // The event text treats a row with an agent id as a user setting and one without
                // as a system setting.
                var eventInfo = setting.AgentId.HasValue
                    ? $"User setting created (key: {setting.Key}; value: {value})"
                    : $"System setting created (key: {setting.Key}; value: {value})";

                businessService.AddEntityEvent(EventTypes.EntityChanged, EntityTypes.Setting, setting.Id, specifier, eventInfo);
                // Add only stages the insert; it reaches the database when the caller saves.
                dbContext.Add(setting);
            }
            //value changed or forced
            else if (setting.Value != value || forceSet)
            {
                // The event text is built before the assignment below, so it can still read the
                // previous value. Swapping the two steps would log the new value twice.
                var eventInfo = setting.AgentId.HasValue
                    ? $"User setting changed (key: {setting.Key}; agentId: {setting.AgentId.Value}; previous value: {setting.Value}; new value: {value})"
                    : $"System setting changed (key: {setting.Key}; previous value: {setting.Value}; new value: {value})";

                businessService.AddEntityEvent(EventTypes.EntityChanged, EntityTypes.Setting, setting.Id, specifier, eventInfo);
                setting.Value = value;
            }
        }

        /// <summary>
        /// Loads the seven general keys in one query with a null agent id and fills
        /// GeneralSettings, using each key's default for any row that is missing.
        /// </summary>
        public async Task<GeneralSettings> GetGeneralSettingsAsync()
        {
            var settings = await settingRepository.SelectByKeysAndAgentIdAsync(new List<string>
            {
                Melsano.Signer.Site.Classes.Constants.Settings.RequireAcceptTermsOfUse.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowIssuer.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSigningDate.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowCompanyInformation.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowTitle.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSignerIdentifier.Key
            }, null);

            var existsTermsOfUse = await dbContext.TermsOfUseVersions.AnyAsync();

            return new GeneralSettings
            {
                RequireAcceptTermsOfUse = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.RequireAcceptTermsOfUse),
                TermsOfUseUrl = existsTermsOfUse
                     ? new Uri(generalConfig.Value.GetSiteUri(), $"/api/terms-of-use/latest").ToString()
                    : null,
                VisualRepresentationShowIssuer = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowIssuer),
                VisualRepresentationShowSigningDate = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSigningDate),
                VisualRepresentationShowCompanyInformation = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowCompanyInformation),
                VisualRepresentationOmitCompanyOwnerInformation = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation),
                VisualRepresentationShowTitle = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowTitle),
                 VisualRepresentationShowSignerIdentifier = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSignerIdentifier)
            };
        }

        /// <summary>
        /// The display flags are read at instance level in one query. Only the signer-identifier
        /// flag depends on subscriptionId, through the organization precedence below.
        /// </summary>
        public async Task<VisualRepresentationSettings> GetVisualRepresentationSettingsAsync(Guid? subscriptionId = null)
        {
            var settings = await settingRepository.SelectByKeysAndAgentIdAsync([

                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowIssuer.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSigningDate.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowCompanyInformation.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowTitle.Key,
                Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSignerIdentifier.Key
            ], null);

            // This value is the instance setting or its default, so it is never null here. The
            // resolver's own fallback query is therefore not reached on this path.
            var instanceValue = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSignerIdentifier);
            var showSignerIdentifier = await GetShowSignerIdentifierAsync(subscriptionId, instanceValue);

            return new VisualRepresentationSettings
            {
                ShowIssuer = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowIssuer),
                ShowSigningDate = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSigningDate),
                ShowCompanyInformation = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowCompanyInformation),
                OmitCompanyOwnerInformation = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation),
                ShowTitle = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowTitle),
                ShowSignerIdentifier = showSignerIdentifier
            };
        }

        /// <summary>
        /// Without a subscription there are no organization settings, so the result comes from the
        /// instance value or the stored setting.
        /// </summary>
        public async Task<bool> GetShowSignerIdentifierAsync(Guid? subscriptionId, bool? instanceValue = null)
        {
            OrganizationGeneralSettingsJson? organizationGeneralSettings = subscriptionId.HasValue
                ? await GetOrganizationGeneralSettingsAsync(subscriptionId.Value)
                : null;

            return await ResolveShowSignerIdentifierAsync(organizationGeneralSettings, instanceValue);
        }

        /// <summary>
        /// Precedence runs from the organization's ShowSignerIdentifier, to the caller's instance
        /// value, to a fresh query of the instance setting. For example, with organization JSON
        /// present but its field null and instanceValue null, the stored setting or its default
        /// decides.
        /// </summary>
        public async Task<bool> ResolveShowSignerIdentifierAsync(OrganizationGeneralSettingsJson? organizationGeneralSettings, bool? instanceValue = null)
        {
            return organizationGeneralSettings?.ShowSignerIdentifier
                ?? instanceValue
                ?? await GetValueAsync(Melsano.Signer.Site.Classes.Constants.Settings.VisualRepresentationShowSignerIdentifier);
        }

        public async Task<bool> ResolveCentralizedLinkRequiresDigitalSignatureAsync(Guid subscriptionId)
        {
            var organizationGeneralSettings = await GetOrganizationGeneralSettingsAsync(subscriptionId);
            return ResolveCentralizedLinkRequiresDigitalSignature(organizationGeneralSettings);
        }

        /// <summary>
        /// Uses the organization's choice when its JSON and field are present; otherwise uses
        /// RequireDigitalSignature from CentralizedLinkConfig.
        /// </summary>
        public bool ResolveCentralizedLinkRequiresDigitalSignature(OrganizationGeneralSettingsJson? organizationGeneralSettings)
        {
            return organizationGeneralSettings?.CentralizedLinkRequiresDigitalSignature
                ?? centralizedLinkConfig.Value.RequireDigitalSignature;
        }

        /// <summary>
        /// Same fallback as above, but for refusal, with AllowRefusal from configuration as the
        /// default.
        /// </summary>
        public bool ResolveCentralizedLinkAllowsRefusal(OrganizationGeneralSettingsJson? organizationGeneralSettings)
        {
            return organizationGeneralSettings?.CentralizedLinkAllowsRefusal
                ?? centralizedLinkConfig.Value.AllowRefusal;
        }

        /// <summary>
        /// The subscription's setting holds only the storage id of the organization's JSON
        /// document. A missing or empty id returns null without calling JsonService.
        /// </summary>
        public async Task<OrganizationGeneralSettingsJson?> GetOrganizationGeneralSettingsAsync(Guid subscriptionId)
        {
            var storageId = await GetValueAsync(Melsano.Signer.Site.Classes.Constants.Settings.OrganizationGeneralSettingsJsonStorageId, subscriptionId: subscriptionId);
            return !string.IsNullOrEmpty(storageId)
                ? await jsonService.GetOrganizationGeneralSettingsAsync(storageId)
                : null;
        }

        /// <summary>
        /// Returns only the instance-level storage id of the billing webhook settings; the document
        /// itself is not loaded here.
        /// </summary>
        public async Task<BillingSettingsDto> GetBillingSettingsAsync()
        {
            var settings = await settingRepository.SelectByKeysAndAgentIdAsync(new List<string>
            {
                Melsano.Signer.Site.Classes.Constants.Settings.BillingWebhookSettingsJsonStorageId.Key
            }, null);

            return new BillingSettingsDto
            {
                WebhookSettingsStorageId = GetValue(settings, Melsano.Signer.Site.Classes.Constants.Settings.BillingWebhookSettingsJsonStorageId)
            };
        }
    }
}
