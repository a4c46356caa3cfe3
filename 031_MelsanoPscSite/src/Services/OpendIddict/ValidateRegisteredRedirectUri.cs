/*
 * An OpenIddict authorization-request validation handler, registered at the same order as the
 * built-in ValidateClientRedirectUri. It runs that built-in redirect URI check only when the
 * request transaction lacks the "Melsano.Psc.RedirectUriValidated" property.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using OpenIddict.Abstractions;
using OpenIddict.Server;
using static OpenIddict.Abstractions.OpenIddictConstants;
using static OpenIddict.Server.OpenIddictServerHandlerFilters;
using static OpenIddict.Server.OpenIddictServerEvents;
using static OpenIddict.Server.OpenIddictServerHandlers.Authentication;

namespace Melsano.Psc.Site.Services.OpendIddict;

public class ValidateRegisteredRedirectUri : IOpenIddictServerHandler<ValidateAuthorizationRequestContext>
{
    /// <summary>
    /// Descriptors registration
    /// </summary>
    public static OpenIddictServerHandlerDescriptor Descriptor { get; } =
        OpenIddictServerHandlerDescriptor.CreateBuilder<ValidateAuthorizationRequestContext>()
            .UseScopedHandler<ValidateRegisteredRedirectUri>()
            .SetOrder(ValidateClientRedirectUri.Descriptor.Order)
            .SetType(OpenIddictServerHandlerType.Custom)
            .Build();

    private readonly IOpenIddictApplicationManager applicationManager;

    public ValidateRegisteredRedirectUri(IOpenIddictApplicationManager applicationManager)
    {
        this.applicationManager = applicationManager;
    }

    /// <summary>
    /// When the check runs, a new ValidateClientRedirectUri is created on each call with the
    /// injected application manager, so validation follows the built-in rules.
    /// </summary>
    public async ValueTask HandleAsync(ValidateAuthorizationRequestContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));
        
        // Only the key's presence matters; its value is never read. Any step earlier in the same
        // transaction can add the key to skip the redirect URI check completely.
        if (context.Transaction.Properties.ContainsKey("Melsano.Psc.RedirectUriValidated"))
            return;

        // use the original OpenIddict handler ValidateClientRedirectUri
        await new ValidateClientRedirectUri(applicationManager).HandleAsync(context);
    }
}
