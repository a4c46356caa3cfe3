using System.Net;
using System.Text;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Formats the engine's e-mails from HTML templates: each "{{name}}" in a template is replaced by the value
/// of that name, HTML-encoded unless the value is trusted (see <see cref="HtmlValue"/>).
/// </summary>
public class EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
{
    protected readonly GeneralConfig Config;
    protected readonly LabelsConfig Labels;
    protected readonly IResourceLoader ResourceLoader;
    protected readonly IThemeProvider Theme;
    protected readonly IStringLocalizerHelper LocalizerHelper;
    protected readonly ApplicationManager AppManager;
    protected readonly EngineOverridableStringLocalizer stringLocalizer;

    public EngineMailFormatter(IOptions<GeneralConfig> configAccessor, IOptions<LabelsConfig> labelsAccessor, IResourceLoader resourceLoader,
        IThemeProvider themeProvider, IStringLocalizerHelper localizerHelper, ApplicationManager appManager)
    {
        Config = configAccessor.Value;
        Labels = labelsAccessor.Value;
        ResourceLoader = resourceLoader;
        Theme = themeProvider;
        LocalizerHelper = localizerHelper;
        AppManager = appManager;
        stringLocalizer = localizerHelper.GetOverridableStringLocalizer<EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData,
            TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>>();
    }

    protected Uri SiteUri => Config.GetSiteUri();

    /// <summary>
    /// The invitation e-mail body.
    /// </summary>
    public virtual string FormatInvite(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite,
        string subscriptionName)
    {
        var claimUri = new Uri(SiteUri, $"/private/claim-access/{invite.ClaimCode}");
        var values = new Dictionary<string, HtmlValue>
        {
            ["siteName"] = Config.SiteName ?? "",
            ["subscriptionName"] = subscriptionName ?? "",
            ["instructions"] = stringLocalizer["invitation-to-access-format", subscriptionName ?? "", Config.SiteName ?? ""].Value,
            ["buttonLink"] = claimUri,
            ["claimCode"] = invite.ClaimCode ?? "",
        };
        return FormatTemplateSafe("Invite", values);
    }

    /// <summary>
    /// The template text; by default the embedded resource "Templates.{name}.html" of the site, else of the engine.
    /// </summary>
    protected virtual string LoadTemplate(string templateName)
    {
        var fileName = "Templates." + (Path.HasExtension(templateName) ? templateName : templateName + ".html");
        var bytes = ResourceLoader.GetFileIfExists(fileName, AppManager.AppAssembly) ?? ResourceLoader.GetFile(fileName, GetType().Assembly);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Loads the template and replaces each value's placeholder by its encoded text.
    /// </summary>
    protected virtual string FormatTemplateSafe(string templateName, Dictionary<string, HtmlValue> values)
    {
        var template = new StringBuilder(LoadTemplate(templateName));
        foreach (var kv in values)
        {
            template.Replace("{{" + kv.Key + "}}", kv.Value?.EncodedValue ?? "");
        }
        return template.ToString();
    }

    /// <summary>
    /// string.Format with HTML-encoded arguments; the format itself is trusted.
    /// </summary>
    protected HtmlValue FormatSafe(string format, params object[] args)
    {
        return HtmlValue.BypassSecurityTrust(string.Format(format, args.Select(a => (object)WebUtility.HtmlEncode(a?.ToString() ?? "")).ToArray()));
    }
}
