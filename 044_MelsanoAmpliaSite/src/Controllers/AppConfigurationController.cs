/*
 * Gives anonymous client apps a snapshot of feature flags and mobile-app settings, read from
 * options at construction, plus a mobile deep link for certificate issuance. The deep link is
 * built from the site URI, the request's secret and an optional return URL. It is returned as is,
 * or for Android wrapped in an intent URI that also takes the store link.
 */
using System;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Configuration;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using UriQuery = Melsano.Amplia.Api.UriQuery;


namespace Melsano.Amplia.Site.Controllers
{
    /// <summary>
    /// Configuration endpoints for client apps.
    /// Apps should use 'api/app-configuration' instead of 'api/configuration/',
    /// because the old endpoint is meant to be removed for prod envs.
    /// </summary>
    [ApiController]
    [AllowAnonymous]
    [Microsoft.AspNetCore.Mvc.Route("api/app-configuration")]
    public class AppConfigurationController : Microsoft.AspNetCore.Mvc.Controller
    {
        private readonly GeneralConfig generalConfig;
        private readonly AppGeneralConfig appConfig;
        private readonly MobileAppConfig mobileAppConfig;
        private readonly AmpliaConfig ampliaConfig;
        private readonly NotificationService notificationService;

        public AppConfigurationController(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appConfig, IOptions<MobileAppConfig> mobileAppConfig, IOptions<AmpliaConfig> ampliaConfig,
            NotificationService notificationService)
        {
            this.generalConfig = generalConfig.Value;
            this.appConfig = appConfig.Value;
            this.mobileAppConfig = mobileAppConfig.Value;
            this.ampliaConfig = ampliaConfig.Value;
            this.notificationService = notificationService;
        }


        /// <summary>
        /// Flags and store links come from option values captured once in the constructor; only
        /// SmsEnabled is asked of the notification service on each call.
        /// </summary>
        [HttpGet]
        public ClientConfiguration Get()
        {
            return new ClientConfiguration()
            {
                SmsEnabled = notificationService.IsSmsEnabled(),
                MobileAppName = mobileAppConfig.Name,
                MobileAppAndroidStoreUri = mobileAppConfig.AndroidStoreUri,
                MobileAppIOSStoreUri = mobileAppConfig.IOSStoreUri,
                BasicOrderCreationEnabled = ampliaConfig.BasicOrderCreationEnabled,
                UserOrderCreationEnabled = ampliaConfig.UserOrderCreationEnabled,
                HidePoweredBy=appConfig.HidePoweredBy,
                DefaultCertificateFormat = appConfig.DefaultCertificateFormat,
            };
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it lives at
        /// api/configuration/mobile-deeplink rather than under the controller's
        /// api/app-configuration prefix.
        /// </summary>
        [HttpPost("/api/configuration/mobile-deeplink")]
        public async Task<object> GetDeepLink([FromBody] MobileDeepLinkRequest request)
        {
            await Task.Yield();

            // A null or empty ReturnUrl becomes null; any other value must parse as an absolute
            // URI, or the Uri constructor throws.
            var returnUrl = string.IsNullOrEmpty(request.ReturnUrl) ? null : new Uri(request.ReturnUrl);
            var queryParams = new UriQuery.CertificateIssueQueryParameters(
                generalConfig.GetSiteUri(),
                request.Secret,
                returnUrl);
            var deepLink = UriQuery.UriQueryParser.CreateCertificateIssueUriV1(mobileAppConfig.CodeSuffix, queryParams);

            // Case and surrounding spaces are ignored, so " Android " selects the intent branch;
            // MobileOS must not be null here.
            var mobileOS = request.MobileOS.ToLower().Trim();

            if (mobileOS == "android")
            {
                var intent = UriQuery.UriQueryParser.CreateAndroidIntentUri(deepLink, mobileAppConfig.AndroidStoreUri);
                return new { data = intent.AbsoluteUri };
            }
            else
            {
                // Every other value, such as "ios" or an unknown name, gets the bare deep link in
                // the same { data } JSON shape.
                return new { data = deepLink.AbsoluteUri };
            }
        }
       
    }
}
