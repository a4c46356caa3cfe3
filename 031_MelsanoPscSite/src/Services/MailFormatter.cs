/*
 * Formats a notification email for an order number by filling the SimpleInfo template through the
 * base engine formatter. The template receives localized text, a logo link, a contact message and
 * the support address. Site and logo URIs are computed once, at construction, from the general
 * config.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Services;

public class MailFormatter :
    EngineMailFormatter<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
{
    private readonly Uri siteUri;
    private readonly Uri logoUri;
    private readonly IStringLocalizer<MailFormatter> mailFormatterLocalizer;

    public MailFormatter(
        IOptions<GeneralConfig> configAccessor,
        IOptions<LabelsConfig> labelsAccessor,
        IResourceLoader resourceLoader,
        IThemeProvider themeProvider,
        IStringLocalizerHelper stringLocalizerHelper,
        IStringLocalizer<MailFormatter> mailFormatterLocalizer,
        ApplicationManager applicationManager)
        : base(
            configAccessor, labelsAccessor, resourceLoader,
            themeProvider, stringLocalizerHelper, applicationManager)
    {
        // Config is usable here because the base constructor has already run. SiteUrl must be an
        // absolute URI or construction throws.
        this.siteUri = new Uri(this.Config.SiteUrl);
        // The leading slash makes this path replace any path in the site URL, keeping only its
        // scheme and authority.
        this.logoUri = new Uri(siteUri, "/theme-assets/light-logo");
        this.mailFormatterLocalizer = mailFormatterLocalizer;
    }

    public string FormatPinPukCardNotification(string orderNumber)
    {
        // Any {0} placeholder in the localized text receives the order number.
        var text = string.Format(mailFormatterLocalizer["PinPukCardText"], orderNumber);

        var props = new Dictionary<string, HtmlValue>
        {
            ["logoUrl"] = logoUri.AbsoluteUri,
            ["text"] = text,
            ["contactMessage"] = mailFormatterLocalizer["ContactMessage"].Value,
            ["supportEmail"] = Config.SupportEmailAddress
        };

        return FormatTemplateSafe("SimpleInfo", props);
    }
}
