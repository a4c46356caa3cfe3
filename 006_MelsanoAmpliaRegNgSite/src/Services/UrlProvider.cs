/*
 * Resolves the public URLs used in links and messages. Most lookups follow one chain: the matching
 * link field on the given authority, then the same field on its certification authority if it is a
 * registration authority, then a value from configuration. Each link found is normalized through
 * Uri.AbsoluteUri, so a non-absolute configured link throws UriFormatException. Issue URLs are
 * chosen by key media type, with cloud media using a separate link.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class UrlProvider
    {
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig;

        public UrlProvider(
            IOptions<GeneralConfig> generalConfig,
            IOptions<OrderConfig> orderConfig,
            IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig)
        {
            this.generalConfig = generalConfig;
            this.orderConfig = orderConfig;
            this.certificateRenewalConfig = certificateRenewalConfig;
        }

        public string GetIssueUrl(Order order)
        {
            return GetIssueUrl(order.KeyMediaType, order.RegistrationAuthority);
        }

        public string GetIssueLink(Order order, string issueKey1 = null, string issueKey2 = null)
        {
            // With order number 123, issueKey1 "A" and issueKey2 "B", this builds the issue URL
            // followed by "?o=123&k1=A&k2=B". The values are appended as given, without escaping.
            var issueUrl = $"{GetIssueUrl(order)}?o={order.Number}";

            // The k1 parameter is added only when key 1 is enabled in config and a value was
            // supplied.
            if(!orderConfig.Value.DisableIssueKey1 && !string.IsNullOrEmpty(issueKey1))
                issueUrl += "&k1=" + issueKey1;

            if (!string.IsNullOrEmpty(issueKey2))
                issueUrl += "&k2=" + issueKey2;

            return issueUrl;
        }

        public string GetOnlineIssuanceUrl(Order order)
        {
            var url = "online-issuance?o=" + order.Number;
            // Relative resolution follows Uri rules. If the site URI's path does not end with a
            // slash, its last segment is replaced instead of extended.
            return new Uri(generalConfig.Value.GetSiteUri(), url).AbsoluteUri;
        }

        public string GetIssueUrl(KeyMediaTypes keyMedia, Authority authority)
        {
            // The cloud branch throws when no cloud link is found anywhere; the regular branch
            // always yields a URL.
            return keyMedia == KeyMediaTypes.Cloud
                ? GetCloudIssueUrl(authority)
                : GetRegularIssueUrl(authority);
        }

        /// <summary>
        /// For non-cloud media this always succeeds; only the cloud lookup can return false.
        /// </summary>
        public bool TryGetIssueUrl(KeyMediaTypes keyMedia, Authority authority, out string issueUrl)
        {
            if(keyMedia == KeyMediaTypes.Cloud)
                return TryGetCloudIssueUrl(authority, out issueUrl);

            issueUrl = GetRegularIssueUrl(authority);
            return true;
        }

        public string GetRegularIssueUrl(Authority authority)
        {
            // Fallback order is OnlineEmissionLink on the authority or its parent, then
            // PrettyIssueUrl, then "issue" under the site URI.
            if (!this.tryGetUrlFromAuthorityOrParent(authority, a => a.OnlineEmissionLink, out var url))
            {
                if (string.IsNullOrEmpty(orderConfig.Value.PrettyIssueUrl))
                    return new Uri(generalConfig.Value.GetSiteUri(), "issue").AbsoluteUri;

                return new Uri(orderConfig.Value.PrettyIssueUrl).AbsoluteUri;
            }

            return url;
        }

        public string GetCloudIssueUrl(Authority authority)
        {
            // This is the throwing form of TryGetCloudIssueUrl, used where a missing cloud link
            // should fail.
            if(!TryGetCloudIssueUrl(authority, out var cloudIssueUrl))
                throw new Exception("The CloudIssueUrl is not configured");

            return cloudIssueUrl;
        }

        public bool TryGetCloudIssueUrl(Authority authority, out string cloudIssueUrl)
        {
            // The authority chain is tried first, then OrderConfig.CloudIssueUrl; failing both
            // gives false with a null URL.
            if(this.tryGetUrlFromAuthorityOrParent(authority, a => a.CloudEmissionLink, out cloudIssueUrl))
                return true;

            if (!string.IsNullOrEmpty(orderConfig.Value.CloudIssueUrl))
            {
                cloudIssueUrl = new Uri(orderConfig.Value.CloudIssueUrl).AbsoluteUri;
                return true;
            }

            cloudIssueUrl = null;
            return false;
        }

        public string GetSiteUrl(Authority authority)
        {
            // Falls back to the site root.
            if (!this.tryGetUrlFromAuthorityOrParent(authority, a => a.SiteLink, out var url))
                return generalConfig.Value.GetSiteUri().AbsoluteUri;

            return url;
        }

        public string GetRevocationUrl(Authority authority)
        {
            // Falls back to "revoke" under the site URI.
            if (!this.tryGetUrlFromAuthorityOrParent(authority, a => a.RevocationLink, out var url))
                return new Uri(generalConfig.Value.GetSiteUri(), "revoke").AbsoluteUri;

            return url;
        }

        public string GetCertificateRenewalLink(Authority authority)
        {
            // Null is returned when no default is configured, so callers must handle a missing
            // renewal link.
            if (!this.tryGetUrlFromAuthorityOrParent(authority, a => a.CertificateRenewalLink, out var url))
            {
                if(string.IsNullOrEmpty(certificateRenewalConfig.Value.DefaultUrl))
                    return null;

                return new Uri(certificateRenewalConfig.Value.DefaultUrl).AbsoluteUri;
            }

            return url;
        }

        public string GetRepositoryUrl(Authority authority, string fallback = null)
        {
            if (!this.tryGetUrlFromAuthorityOrParent(authority, a => a.RepositoryLink, out var url))
                return fallback ?? generalConfig.Value.GetSiteUri().AbsoluteUri;

            return url;
        }

        /// <summary>
        /// Looks one level up only: a registration authority falls back to its certification
        /// authority, and other authority types use just their own field.
        /// </summary>
        private bool tryGetUrlFromAuthorityOrParent(Authority authority, Func<Authority, string> getter, out string link)
        {
            if (authority == null)
            {
                link = null;
                return false;
            }

            link = getter(authority);

            if(string.IsNullOrEmpty(link) && authority is RegistrationAuthority registrationAuthority)
                link = getter(registrationAuthority.CertificationAuthority);

            // An empty link on both levels counts as not found, so callers apply their own
            // defaults.
            if(string.IsNullOrEmpty(link))
            {
                link = null;
                return false;
            }

            // Normalizing means equal links compare equal; for example, a bare host gains a
            // trailing slash.
            link = new Uri(link).AbsoluteUri;
            return true;
        }
    }
}
