/*
 * Picks the base URL for the app: AppUrl from AppGeneralConfig when it is non-empty, otherwise
 * SiteUrl from GeneralConfig.
 */
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System;
using Melsano.Psc.Site.Configuration;

namespace Melsano.Psc.Site.Services
{
    public class ConfigurationService
    {
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<AppGeneralConfig> appConfig;

        public ConfigurationService(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appConfig)
        {
            this.generalConfig = generalConfig;
            this.appConfig = appConfig;
        }

        public string AppOrSiteUrl => !string.IsNullOrEmpty(appConfig.Value.AppUrl) ? appConfig.Value.AppUrl : generalConfig.Value.SiteUrl;

        /// <summary>
        /// A new Uri is built on each access. A relative or malformed URL throws UriFormatException
        /// here, and a null one throws ArgumentNullException.
        /// </summary>
        public Uri AppOrSiteUri => new Uri(AppOrSiteUrl);
    }
}
