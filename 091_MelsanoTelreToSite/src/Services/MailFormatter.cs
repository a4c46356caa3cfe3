/*
 * Binds the engine's generic mail formatter to this site's entity, DTO and enum types, fixing
 * which subscription, agent, access, authorization and role types it formats. It adds no behavior
 * of its own. The constructor forwards every injected configuration, resource, theme, localization
 * and application dependency unchanged to the base class.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services
{
    public class MailFormatter : Melsano.Spa.Engine.Services.EngineMailFormatter<
        // Entities
        Subscription,
        Entities.Agent,
        Entities.SubscriptionAccess,

        // Dtos
        AuthorizationData,
        RootAuthorizationData,

        // Enums
        EventTypes,
        EntityTypes,
        Roles,
        RootRoles
        >
    {
        public MailFormatter(
            IOptions<Spa.Engine.Configuration.GeneralConfig> configAccessor,
            IOptions<Spa.Engine.Configuration.LabelsConfig> labelsAccessor,
            IResourceLoader resourceLoader,
            IThemeProvider themeProvider,
            IStringLocalizerHelper stringLocalizerHelper,
            ApplicationManager appManager)
            : base(configAccessor, labelsAccessor, resourceLoader, themeProvider, stringLocalizerHelper, appManager)
        {
        }
    }
}
