/*
 * Stores and reads key/value settings, optionally scoped to an agent and a subscription, and
 * converts between typed SettingKey values and the string kept in each Setting row. Reads go
 * through the repository by one key or a list of keys. When there is no row or no value, a read
 * falls back to the key's DefaultValue. Writes go through setSettingAsync, which finds or creates
 * the row, records an entity event through BusinessService and only stages the change in
 * AppDbContext. Callers of SetSettingAsync must therefore call SaveChangesAsync themselves;
 * UpdateGeneralSettingsAsync does this for its own writes. The Get*SettingsAsync methods build
 * DTOs from rows read with a null agent id.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public class SettingService
    {
        /// <summary>
        /// Receives the audit event raised whenever a setting row is created or changed.
        /// </summary>
        private readonly BusinessService businessService;
        private readonly SettingRepository settingRepository;
        /// <summary>
        /// Supplies the site base URI used to build the terms-of-use link in
        /// GetGeneralSettingsAsync.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Shared unit of work: new rows are added here and value changes are tracked here, so
        /// nothing reaches the database until SaveChangesAsync runs on it.
        /// </summary>
        private readonly AppDbContext dbContext;

        public SettingService(
            BusinessService businessService,
            SettingRepository settingRepository,
            IOptions<GeneralConfig> generalConfig,
            AppDbContext dbContext)
        {
            this.businessService = businessService;
            this.settingRepository = settingRepository;
            this.generalConfig = generalConfig;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Applies a partial update. Each flag left null is skipped and keeps its stored value, so
        /// a request with only RequireAcceptTermsOfUse set touches only that row. All writes use no
        /// agent and no subscription, and they are committed together by the single save at the
        /// end.
        /// </summary>
        public async Task UpdateGeneralSettingsAsync(GeneralSettings generalSettings)
        {
            if (generalSettings.RequireAcceptTermsOfUse.HasValue)
                await SetSettingAsync(Constants.Settings.RequireAcceptTermsOfUse, generalSettings.RequireAcceptTermsOfUse.Value);

            if (generalSettings.VisualRepresentationShowIssuer.HasValue)
                await SetSettingAsync(Constants.Settings.VisualRepresentationShowIssuer, generalSettings.VisualRepresentationShowIssuer.Value);

            if (generalSettings.VisualRepresentationShowSigningDate.HasValue)
                await SetSettingAsync(Constants.Settings.VisualRepresentationShowSigningDate, generalSettings.VisualRepresentationShowSigningDate.Value);

            if (generalSettings.VisualRepresentationShowCompanyInformation.HasValue)
                await SetSettingAsync(Constants.Settings.VisualRepresentationShowCompanyInformation, generalSettings.VisualRepresentationShowCompanyInformation.Value);

            if (generalSettings.VisualRepresentationShowTitle.HasValue)
                await SetSettingAsync(Constants.Settings.VisualRepresentationShowTitle, generalSettings.VisualRepresentationShowTitle.Value);

            if (generalSettings.VisualRepresentationOmitCompanyOwnerInformation.HasValue)
                await SetSettingAsync(Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation, generalSettings.VisualRepresentationOmitCompanyOwnerInformation.Value);

            // Needed because SetSettingAsync only stages added rows and changed values; without
            // this call the updates would never be persisted.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Looks up the single row for this key at the given scope and converts it. A missing row
        /// or a null value yields key.DefaultValue. Null agentId or subscriptionId are handed to
        /// the repository unchanged, and the repository decides how they match rows.
        /// </summary>
        public async Task<T> GetValueAsync<T>(SettingKey<T> key, Guid? agentId = null, Guid? subscriptionId = null)
        {
            var settingUser = await this.settingRepository.SelectByKeyAsync(key.Key, agentId, subscriptionId);

            return this.getValue(settingUser, key.DefaultValue);
        }
        /// <summary>
        /// Works on a list that was already loaded in bulk and takes the first row whose Key
        /// matches. Agent and subscription are not compared here, so the list must already be
        /// limited to one scope, otherwise the first match wins.
        /// </summary>
        public T GetValue<T>(List<Setting> settings, SettingKey<T> key)
        {
            var setting = settings.FirstOrDefault(s => s.Key == key.Key);

            return this.getValue(setting, key.DefaultValue);
        }
        /// <summary>
        /// Turns the stored string into T. For T = bool? and Value "True", the underlying type is
        /// bool and Convert.ChangeType returns true. A value that cannot be converted throws
        /// instead of falling back to the default.
        /// </summary>
        private T getValue<T>(Setting setting, T defaultValue)
        {
            if (setting == null || setting.Value == null)
                return defaultValue;

            // Handled before ChangeType because Convert.ChangeType cannot turn a string into an
            // enum. Enum.Parse accepts a member name or a numeric string and throws on anything
            // else.
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), setting.Value);

            // Unwraps Nullable<X> to X because ChangeType cannot target a nullable type directly.
            // The converted value is then cast back to T.
            var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(setting.Value, targetType);
        }

        /// <summary>
        /// Serialises the value with ToString before storing it. A null value stores a null Value,
        /// which a later read returns as the key's default. The change is only staged, so the
        /// caller must save.
        /// </summary>
        public async Task SetSettingAsync<T>(SettingKey<T> key, T value, Guid? agentId = null, Guid? subscriptionId = null, bool forceSet = false)
        {
            // For non-nullable value types this test is always false, so only reference types and
            // empty nullables take the null branch.
            if (value == null)
                await this.setSettingAsync(key.Key, null, agentId, subscriptionId, forceSet);
            else
                await this.setSettingAsync(key.Key, value.ToString(), agentId, subscriptionId, forceSet);
        }
        
        /// <summary>
        /// Finds the row at the exact key, agent and subscription scope. It adds a new row or
        /// updates the existing one, and it writes an audit event in both cases. An unchanged value
        /// does nothing unless forceSet is true; with forceSet the change event is logged again
        /// even though the value is the same.
        /// </summary>
        private async Task setSettingAsync(string key, string value, Guid? agentId = null, Guid? subscriptionId = null, bool forceSet = false)
        {
            Setting setting = await this.settingRepository.SelectByKeyAsync(key, agentId, subscriptionId);

            // The event is attached to the subscription that owns the setting, or to the root
            // specifier when the setting has no subscription.
            var subscriptionSpecifier = subscriptionId != null ? SubscriptionSpecifier.FromDbSubscriptionId(subscriptionId) : SubscriptionSpecifier.Root;

            if (setting == null)
            {
                // The Id is generated here rather than by the database, so setting.Id already
                // exists for the event below, before any save.
                setting = new Setting()
                {
                    Id = Guid.NewGuid(),
                    Key = key,
                    Value = value,
                    AgentId = agentId,
                    SubscriptionId = subscriptionId,
                };

                // A row with an AgentId is described as a user setting and one without as a system
                // setting. Creation is also logged under EntityUpdated.
                this.businessService.AddEntityEvent(EventTypes.EntityUpdated, EntityTypes.Setting, setting.Id, subscriptionSpecifier, setting.AgentId != null ?
                    $"User setting created (key: {setting.Key}; value: {value})" :
                    $"System setting created (key: {setting.Key}; value: {value})");

                // Only tracked here; the row is inserted when the caller runs SaveChangesAsync.
                this.dbContext.Add(setting);
            }
            else
            if (setting.Value != value || forceSet)
            {
                // Reached when the stored string differs from the new one or forceSet is set. The
                // string comparison is ordinal, so "True" versus "true" counts as a change.
                this.businessService.AddEntityEvent(EventTypes.EntityUpdated, EntityTypes.Setting, setting.Id, subscriptionSpecifier, setting.AgentId != null ?
                    $"User setting changed (key: {setting.Key}; agentId: {setting.AgentId.Value}; previous value: {setting.Value}; new value: {value})" :
                    $"System setting changed (key: {setting.Key}; previous value: {setting.Value}; new value: {value})");

                // Assigned only after the event text is built; assigning earlier would make the
                // logged previous value equal the new one.
                setting.Value = value;
            }
        }

        /// <summary>
        /// Loads all six general keys in one repository query and maps each through GetValue, so
        /// keys without a row fall back to their defaults.
        /// </summary>
        public async Task<GeneralSettings> GetGeneralSettingsAsync()
        {
            var keys = new List<string> {
                Constants.Settings.RequireAcceptTermsOfUse.Key,
                Constants.Settings.VisualRepresentationShowIssuer.Key,
                Constants.Settings.VisualRepresentationShowSigningDate.Key,
                Constants.Settings.VisualRepresentationShowCompanyInformation.Key,
                Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation.Key,
                Constants.Settings.VisualRepresentationShowTitle.Key
            };

            // The null agent id matches how UpdateGeneralSettingsAsync writes these keys, since it
            // passes no agent.
            var settings = await this.settingRepository.SelectByKeysAndAgentIdAsync(keys, null);
            // TermsOfUseUrl is offered only when at least one terms-of-use version exists;
            // otherwise it stays null.
            var hasTermsOfUseVersions = await dbContext.TermsOfUseVersions.AnyAsync();

            // The relative path starts with "/", so new Uri replaces any path on the site URI. A
            // base path such as /app/ is dropped, not prefixed.
            return new GeneralSettings
            {
                RequireAcceptTermsOfUse = this.GetValue(settings, Constants.Settings.RequireAcceptTermsOfUse),
                TermsOfUseUrl = hasTermsOfUseVersions ? new Uri(this.generalConfig.Value.GetSiteUri(), "/api/terms-of-use/latest").ToString() : null,
                VisualRepresentationShowIssuer = this.GetValue(settings, Constants.Settings.VisualRepresentationShowIssuer),
                VisualRepresentationShowSigningDate = this.GetValue(settings, Constants.Settings.VisualRepresentationShowSigningDate),
                VisualRepresentationShowCompanyInformation = this.GetValue(settings, Constants.Settings.VisualRepresentationShowCompanyInformation),
                VisualRepresentationOmitCompanyOwnerInformation = this.GetValue(settings, Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation),
                VisualRepresentationShowTitle = this.GetValue(settings, Constants.Settings.VisualRepresentationShowTitle),
            };
        }

        /// <summary>
        /// Uses the same read pattern as GetGeneralSettingsAsync, limited to the five
        /// visual-representation keys and without the terms-of-use check.
        /// </summary>
        public async Task<VisualRepresentationSettings> GetVisualRepresentationSettingsAsync()
        {
            var keys = new List<string> {
                Constants.Settings.VisualRepresentationShowIssuer.Key,
                Constants.Settings.VisualRepresentationShowSigningDate.Key,
                Constants.Settings.VisualRepresentationShowCompanyInformation.Key,
                Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation.Key,
                Constants.Settings.VisualRepresentationShowTitle.Key
            };

            var settings = await this.settingRepository.SelectByKeysAndAgentIdAsync(keys, null);

            return new VisualRepresentationSettings
            {
                ShowIssuer = this.GetValue(settings, Constants.Settings.VisualRepresentationShowIssuer),
                ShowSigningDate = this.GetValue(settings, Constants.Settings.VisualRepresentationShowSigningDate),
                ShowCompanyInformation = this.GetValue(settings, Constants.Settings.VisualRepresentationShowCompanyInformation),
                OmitCompanyOwnerInformation = this.GetValue(settings, Constants.Settings.VisualRepresentationOmitCompanyOwnerInformation),
                ShowTitle = this.GetValue(settings, Constants.Settings.VisualRepresentationShowTitle),
            };
        }
        
        /// <summary>
        /// Reads the billing key with a null agent id. WebhookSettingsStorageId gets the key's
        /// default when no row exists.
        /// </summary>
        public async Task<BillingSettingsDto> GetBillingSettingsAsync()
        {
            var keys = new List<string> {
                Constants.Settings.BillingWebhookSettingsJsonStorageId.Key
            };

            var settings = await this.settingRepository.SelectByKeysAndAgentIdAsync(keys, null);

            return new BillingSettingsDto
            {
                WebhookSettingsStorageId = this.GetValue(settings, Constants.Settings.BillingWebhookSettingsJsonStorageId),
            };
        }
    }
}
