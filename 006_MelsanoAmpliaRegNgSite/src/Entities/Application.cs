/*
 * Persists an application agent with an optional subscription link, a soft-delete flag and webhook
 * configuration kept in two text columns. Webhook settings round-trip as JSON through
 * WebhookSettingsJson. The webhook secret is stored only in protected form, encrypted and
 * decrypted under one fixed purpose through an IDataProtectionProvider that the caller passes in.
 * Each getter recomputes from the stored columns on every call, so nothing is cached between
 * reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class Application : Agent, IApplication<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>, IEntity
    {
        /// <summary>
        /// Passed only when serializing in SetWebhookSettings; getWebhookSettings deserializes with
        /// JsonConvert's default settings.
        /// </summary>
        static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public override AgentTypes Type
        {
            get { return AgentTypes.Application; }
        }

        public override EntityTypes EntityType
        {
            get { return EntityTypes.Application; }
        }

        public Guid? SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        /// <summary>
        /// Not mapped: EF persists only SubscriptionId. The getter rebuilds this wrapper from that
        /// id on every read, and the setter keeps just the specifier's DbSubscriptionId.
        /// </summary>
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier
        {
            get => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);
            set => SubscriptionId = value.DbSubscriptionId;
        }

        public bool IsDeleted { get; set; }

        public string GrantAppId { get; set; }

        #region Webhook

        public string WebhookSettingsJson { get; set; }

        public string WebhookProtectedSecret { get; set; }

        /// <summary>
        /// Deserializes the JSON on every read; a null or empty column yields false.
        /// </summary>
        [NotMapped]
        public bool IsWebhookEnabled => getWebhookSettings()?.Enabled ?? false;

        public WebhookSettings GetWebhookSettings()
        {
            return getWebhookSettings();
        }

        private WebhookSettings getWebhookSettings()
        {
            if (string.IsNullOrEmpty(WebhookSettingsJson))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<WebhookSettings>(WebhookSettingsJson);
        }

        public void SetWebhookSettings(WebhookSettings webhookSettings)
        {
            if (webhookSettings == null)
            {
                WebhookSettingsJson = null;
                return;
            }

            var json = JsonConvert.SerializeObject(webhookSettings, JsonSerializerSettings);
            WebhookSettingsJson = json;
        }

        public string GetWebhookUnprotectedSecret(IDataProtectionProvider dataProtectionProvider)
        {
            if (string.IsNullOrEmpty(WebhookProtectedSecret))
            {
                return null;
            }

            // The purpose must match the one used in SetWebhookSecret, since a protector created
            // for another purpose cannot unprotect the value.
            var dataProtector = dataProtectionProvider.CreateProtector(DataProtectionPurposes.WebhookSecretProtection);
            return dataProtector.Unprotect(WebhookProtectedSecret);
        }

        public void SetWebhookSecret(string secret, IDataProtectionProvider dataProtectionProvider)
        {
            // A null or empty secret clears the stored value, so GetWebhookUnprotectedSecret then
            // returns null.
            if (string.IsNullOrEmpty(secret))
            {
                WebhookProtectedSecret = null;
                return;
            }

            var dataProtector = dataProtectionProvider.CreateProtector(DataProtectionPurposes.WebhookSecretProtection);
            var protectedValue = dataProtector.Protect(secret);
            WebhookProtectedSecret = protectedValue;
        }

        public List<WebhookNotification> WebhookNotifications { get; set; }

        #endregion
    }

    
    /// <summary>
    /// Closes the engine's generic application key type over this site's subscription, agent,
    /// application, access, entity-type and role types.
    /// </summary>
    public class ApplicationKey : EngineApplicationKey<Subscription, Agent, Application, SubscriptionAccess, EntityTypes, Roles, RootRoles> { }
}
