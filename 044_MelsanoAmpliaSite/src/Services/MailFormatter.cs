/*
 * Builds the HTML bodies of the site's e-mails by filling named templates with localized strings,
 * links and order data. The constructor reads the site URI from the base class's config once and
 * bases the logo link on it. Each Format method then builds its links relative to that URI, picks
 * a display name and fills a dictionary of template placeholders. It passes that dictionary with a
 * template name to the base class's FormatTemplateSafe.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services
{
    public class MailFormatter :
        EngineMailFormatter<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
    {
        private readonly IStringLocalizer<MailFormatter> stringLocalizer;
        private readonly IOptions<AmpliaConfig> ampliaConfig;
        private readonly Uri siteUri;
        private readonly Uri logoUri;

        public MailFormatter(
            IOptions<GeneralConfig> configAccessor,
            IOptions<LabelsConfig> labelsAccessor,
            IResourceLoader resourceLoader,
            IThemeProvider themeProvider,
            IStringLocalizerHelper stringLocalizerHelper,
            IStringLocalizer<MailFormatter> stringLocalizer,
            IOptions<AmpliaConfig> ampliaConfig,
            ApplicationManager appManager
        ) : base(
            configAccessor, labelsAccessor, resourceLoader, themeProvider, stringLocalizerHelper, appManager
        )
        {
            this.stringLocalizer = stringLocalizer;
            this.ampliaConfig = ampliaConfig;
            siteUri = Config.GetSiteUri();

            // The rooted path replaces any path in the site URI, so the logo always sits at
            // /theme-assets/light-logo on the site's host.
            logoUri = new Uri(siteUri, "/theme-assets/light-logo");
        }


        public override string FormatInvite(Invite<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles> invite, string subscriptionName)
        {
            Uri privateUri = new Uri(siteUri, "/private/");
            // Because privateUri ends in a slash, combining it with "s" keeps the /private/
            // segment and gives /private/s. The claim-access link works the same way.
            Uri landlordUri = new Uri(privateUri, "s");
            Uri inviteAccessUri = new Uri(privateUri, $"claim-access/{invite.ClaimCode}");

            // A null subscription name switches to the localized admin-area wording. An empty
            // string is not null, so it still yields the subscription label followed by nothing.
            string tenantName = subscriptionName is not null
                ? $"{Labels.TheSubscription} {subscriptionName}"
                : stringLocalizer["TheAdminArea"];

            var instructions = stringLocalizer["InviteInstructions", tenantName, Config.SiteName];
            var failover = stringLocalizer["InviteFailover", landlordUri.AbsoluteUri];

            var values = new Dictionary<string, HtmlValue>
            {
                { "logoUrl", logoUri },
                { "instructions", instructions.Value },
                { "buttonLink", inviteAccessUri },
                { "buttonMessage", stringLocalizer["AcceptInviteAction"].Value },
                { "failoverMessage", failover.Value },
                { "claimCode", invite.ClaimCode },
                { "contactMessage", stringLocalizer["NeedHelpContactUsAt"].Value },
                { "supportEmail", Config.SupportEmailAddress }
            };

            return FormatTemplateSafe("Invite", values);
        }

        public string FormatCertificateIssue(Entities.Order order)
        {
            // These paths have no leading slash, so they resolve against the site URI's path. A
            // site URI ending in a slash keeps its last segment, and one without a trailing slash
            // loses it.
            Uri orderUri = new Uri(siteUri, $"issue/{order.Secret}");
            Uri issueUri = new Uri(siteUri, "issue");

            // The name comes from the order parameters only when they are
            // PkiBrazilCertificateParameters. Otherwise, or when that name is null or empty, the
            // order alias is used.
            string name = (order.GetParameters() as PkiBrazilCertificateParameters)?.Name;
            if (string.IsNullOrEmpty(name))
            {
                name = order.Alias;
            }

            // Keys must match the placeholders of the "Issue" template. The failover entry is the
            // only one wrapped with HtmlValue.BypassSecurityTrust, while the other entries convert
            // implicitly from strings and URIs.
            var values = new Dictionary<string, HtmlValue>
            {
                { "logoUrl", logoUri },
                { "greetingPrefix", $"{stringLocalizer["Greeting"]} "},
                { "greetingName", name },
                { "greetingSuffix", "," },
                { "instructions", stringLocalizer["CertificateIssueInstructions"].Value },
                { "buttonLink", orderUri },
                { "buttonMessage", stringLocalizer["IssueCertificateAction"].Value },
                { "failoverMessage", HtmlValue.BypassSecurityTrust(stringLocalizer["CertificateIssueFailover", issueUri.AbsoluteUri])},
                { "secret", order.Secret },
                { "contactMessage", stringLocalizer["NeedHelpContactUsAt"].Value },
                { "supportEmail", Config.SupportEmailAddress }
            };

            return FormatTemplateSafe("Issue", values);
        }

        public string FormatUserCertificateIssue(Entities.Order order)
        {
            string name = (order.GetParameters() as PkiBrazilCertificateParameters)?.Name;

            if (string.IsNullOrEmpty(name))
            {
                name = order.Alias;
            }

            // No order-specific link is built here. The button points to the configured
            // CloudCertManagementUrl, which must be absolute or the Uri constructor throws, and
            // there is no failover or secret entry.
            var values = new Dictionary<string, HtmlValue>
            {
                { "logoUrl", logoUri },
                { "greetingPrefix", $"{stringLocalizer["Greeting"]} "},
                { "greetingName", name },
                { "greetingSuffix", "," },
                { "instructions", stringLocalizer["UserCertificateIssueInstructions"].Value },
                { "buttonLink", new Uri(ampliaConfig.Value.CloudCertManagementUrl) },
                { "buttonMessage", stringLocalizer["IssueCertificateAction"].Value },
                { "contactMessage", stringLocalizer["NeedHelpContactUsAt"].Value },
                { "supportEmail", Config.SupportEmailAddress }
            };

            return FormatTemplateSafe("IssueUser", values);
        }

        public string FormatSetPasswordAndIssueCertificate(Entities.Order order, string setPasswordLink)
        {
            string name = (order.GetParameters() as PkiBrazilCertificateParameters)?.Name;

            if (string.IsNullOrEmpty(name))
            {
                name = order.Alias;
            }

            // setPasswordLink must be an absolute URI string, since new Uri throws on relative or
            // null input. An extra afterMessage placeholder is supplied for the
            // SetPasswordAndIssue template.
            var values = new Dictionary<string, HtmlValue>
            {
                { "logoUrl", logoUri },
                { "greetingPrefix", $"{stringLocalizer["Greeting"]} "},
                { "greetingName", name },
                { "greetingSuffix", "," },
                { "instructions", stringLocalizer["SetPasswordAndIssueCertificateInstructions"].Value },
                { "buttonLink", new Uri(setPasswordLink) },
                { "buttonMessage", stringLocalizer["SetPasswordAction"].Value },
                { "afterMessage", stringLocalizer["SetPasswordAndIssueCertificateAfterMessage"].Value },
                { "contactMessage", stringLocalizer["NeedHelpContactUsAt"].Value },
                { "supportEmail", Config.SupportEmailAddress }
            };

            return FormatTemplateSafe("SetPasswordAndIssue", values);
        }

    }
}
