/*
 * Resolves localized text, letting configured overrides take precedence over the site's resource
 * files. A caller names a localizer and a resource key. The matching string localizer is either
 * one of three injected ones or one built by the factory from the enum name. CustomResourcesConfig
 * is then checked for an override of that key in the current UI language, and the resource file's
 * value is used whenever no non-empty override is found.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;
using System.Threading;

namespace Melsano.Signer.Site.Services
{
    public class CustomLocalizerService
    {
        private readonly IOptions<CustomResourcesConfig> customResourcesConfig;
        private readonly IStringLocalizer<MailFormatter> mailFormatterLocalizer;
        private readonly IStringLocalizer<NotificationRepository> notificationRepositoryLocalizer;
        private readonly IStringLocalizer<NotificationService> notificationServiceLocalizer;
        private readonly IStringLocalizerFactory localizerFactory;


        public CustomLocalizerService(
            IOptions<CustomResourcesConfig> customResourcesConfig,
            IStringLocalizer<MailFormatter> mailFormatterLocalizer,
            IStringLocalizer<NotificationRepository> notificationRepositoryLocalizer,
            IStringLocalizer<NotificationService> notificationServiceLocalizer,
            IStringLocalizerFactory localizerFactory
            )
        {
            this.customResourcesConfig = customResourcesConfig;
            this.mailFormatterLocalizer = mailFormatterLocalizer;
            this.notificationRepositoryLocalizer = notificationRepositoryLocalizer;
            this.notificationServiceLocalizer = notificationServiceLocalizer;
            this.localizerFactory = localizerFactory;
        }

        /// <summary>
        /// The mail formatter's resource named by the given member (Greetings, GrantAccess...).
        /// </summary>
        public string GetOrDefault(CustomLocalizers resource) => GetOrDefault(CustomLocalizers.MailFormatter, resource.ToString());

        /// <summary>
        /// The mail formatter's resource whose key is built by name ("WebhookUnavailableSubject"...).
        /// </summary>
        public string GetOrDefault(string resource) => GetOrDefault(CustomLocalizers.MailFormatter, resource);

        /// <summary>
        /// The two shorter overloads route here with the mail formatter localizer, so this method
        /// holds all the lookup and fallback rules.
        /// </summary>
        public string GetOrDefault(CustomLocalizers localizerName, string resource)
        {
            IStringLocalizer localizer;
            switch (localizerName)
            {
                case CustomLocalizers.MailFormatter:
                    localizer = mailFormatterLocalizer;
                    break;
                case CustomLocalizers.NotificationRepository:
                    localizer = notificationRepositoryLocalizer;
                    break;
                case CustomLocalizers.NotificationService:
                    localizer = notificationServiceLocalizer;
                    break;
                default:
                    // The other localizers (Emails, Subject, Validation...) are the site's resources of that name.
                    localizer = localizerFactory.Create(localizerName.ToString(), typeof(CustomLocalizerService).Assembly.GetName().Name!);
                    break;
            }

            // Starts empty so that a missing Localizers section, or an override whose chosen value
            // is null or empty, falls through to the resource file at the final return.
            string customResource = "";
            var customLocalizers = customResourcesConfig.Value.Localizers;

            if (customLocalizers != null)
            {
                customLocalizers.TryGetValue(localizerName, out ResourceLocalizer? genericLocalizer);

                // A null genericLocalizer makes the comparison null != true, which is true, so
                // both a missing localizer entry and a missing key return the resource-file value
                // at once.
                if (genericLocalizer?.Resources.ContainsKey(resource) != true)
                {
                    return localizer[resource];
                }

                LocalizableResource resourceElement = genericLocalizer.Resources[resource];
                // Only the language part of the culture counts, so es-MX and es-ES both select the
                // es override. Each of the three languages falls back to Default when its own
                // value is null.
                switch (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "pt":
                        customResource = resourceElement.pt ?? resourceElement.Default;
                        break;
                    case "en":
                        customResource = resourceElement.en ?? resourceElement.Default;
                        break;
                    case "es":
                        customResource = resourceElement.es ?? resourceElement.Default;
                        break;
                    default:
                        // Any other language, for example fr-FR giving fr, uses Default directly.
                        customResource = resourceElement.Default;
                        break;
                }
            }

            // For example, with culture en, a null en value and an empty Default, customResource
            // is empty, so the resource file's value is returned.
            return string.IsNullOrEmpty(customResource) ? localizer[resource] : customResource;
        }
    }
}
