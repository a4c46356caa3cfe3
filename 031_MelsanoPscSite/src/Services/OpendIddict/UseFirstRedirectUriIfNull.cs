using System;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using OpenIddict.Abstractions;
using OpenIddict.Server;
using static OpenIddict.Abstractions.OpenIddictConstants;
using static OpenIddict.Server.OpenIddictServerEvents;
using static OpenIddict.Server.OpenIddictServerHandlers.Authentication;
using static OpenIddict.Server.OpenIddictServerHandlerFilters;

namespace Melsano.Psc.Site.Services.OpendIddict;

/// <summary>
/// Runs before the stock redirect check and fills in a missing redirect_uri, so clients that omit
/// it still pass that check.
/// </summary>
public class UseFirstRedirectUriIfNull : IOpenIddictServerHandler<ValidateAuthorizationRequestContext>
{
    private readonly IOpenIddictApplicationManager applicationManager;

    public UseFirstRedirectUriIfNull(IOpenIddictApplicationManager applicationManager)
    {
        this.applicationManager = applicationManager;
    }

    /// <summary>
    /// One below the stock ValidateClientRedirectUri order, so this handler always runs just before
    /// it and the check sees the filled-in URI.
    /// </summary>
    public static int Order { get; } = ValidateClientRedirectUri.Descriptor.Order - 1;

    /// <summary>
    /// Descriptors registration
    /// </summary>
    public static OpenIddictServerHandlerDescriptor Descriptor { get; } =
        OpenIddictServerHandlerDescriptor.CreateBuilder<ValidateAuthorizationRequestContext>()
            .UseScopedHandler<UseFirstRedirectUriIfNull>()
            .SetOrder(Order)
            .SetType(OpenIddictServerHandlerType.Custom)
            .Build();

    /// <summary>
    /// Checks if the request contains a redirect_uri and use the first redirect_uri from the application
    /// if redirect_uri is not filled in the request (implicit or authorization code flow).
    /// </summary>
    /// <param name="context">The context associated with the event to process.</param>
    public async ValueTask HandleAsync(ValidateAuthorizationRequestContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        if (context.RedirectUri == null)
        {
            // An unknown client or one with no registered URIs leaves the request unchanged, so
            // the later validation still decides on it.
            var application = await applicationManager.FindByClientIdAsync(context.ClientId);
            if (application == null)
                return;
            var redirectUris = await applicationManager.GetRedirectUrisAsync(application);
            if (redirectUris.IsDefaultOrEmpty)
                return;
            // Takes the first URI as registered; with several registered, their stored order picks
            // the default.
            context.SetRedirectUri(redirectUris[0]);
        }
    }
}
