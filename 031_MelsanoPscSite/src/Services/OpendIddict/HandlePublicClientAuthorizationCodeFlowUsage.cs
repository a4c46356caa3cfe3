using Melsano.Psc.Site.Entities;
using Microsoft.Extensions.Logging;
using OpenIddict.Abstractions;
using OpenIddict.Core;
using OpenIddict.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Services.OpendIddict;
/// <summary>
/// This is a custom implementation of ValidateAuthorizationRequestContext so we can overwrite
/// the default behavior and set a fake website. We'll need to overwrite the redirect uri later
/// in the flow.
/// 
/// This was done because OpenIdDict history state that the redirect uri was not set for mobile applications
/// </summary>
/// <remarks>
/// On this stage we're just checking if this is a valid public app using the authorization code flow.
/// If so, we do not want to perform redirect uri validation yet so we instead store the validated uri
/// in the authorize context for later use during sign-in.
/// </remarks>
public class HandlePublicClientAuthorizationCodeFlowUsage : IOpenIddictServerHandler<OpenIddictServerEvents.ValidateAuthorizationRequestContext>
{
	/// <summary>
	/// Transaction key marking the redirect URI as already accepted, so later handlers skip the
	/// check.
	/// </summary>
	public const string RedirectUriValidatedProperty = "Melsano.Psc.RedirectUriValidated";
	/// <summary>
	/// Runs just before UseFirstRedirectUriIfNull.
	/// </summary>
	static public int Order => UseFirstRedirectUriIfNull.Order - 1;
	/// <summary>
	/// Fallback for public clients that omit redirect_uri. Its host is on the allowed list, so it
	/// passes ValidateRedirectUri.
	/// </summary>
	static public string DefaultRedirectUri => "https://invalid/";
	/// <summary>
	/// A new list is built on each access, so callers cannot change the allowed set.
	/// </summary>
	static public List<string> AllowedRedirectUriSchemes => new List<string> {"https", "http"};
	static public List<string> AllowedRedirectUriHosts => new List<string> {"invalid", "localhost"};

	private readonly OpenIddictApplicationManager<PscApplication> applicationManager;

	public HandlePublicClientAuthorizationCodeFlowUsage(OpenIddictApplicationManager<PscApplication> applicationManager)
    {
    	this.applicationManager = applicationManager;
    }

	/// <summary>
	/// Validates the uri and redirects
	/// </summary>
	public async ValueTask HandleAsync(OpenIddictServerEvents.ValidateAuthorizationRequestContext context)
    {
        if (context is null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // If the request is not made using the authorization code flow, skip it.
        if (!context.EndpointType.Equals(OpenIddictServerEndpointType.Authorization) ||
            context.Request.ResponseType != OpenIddictConstants.ResponseTypes.Code)
        {
            return;
        }

        var application = await applicationManager.FindByClientIdAsync(context.ClientId);
        // If the application type is not public, skip it.
        if (application.ClientType != OpenIddictConstants.ClientTypes.Public)
        {
            return;
        }

        // Public clients should specify a redirect URI.
        // If one was not supplied, use a fallback (invalid) endpoint.
        if (string.IsNullOrEmpty(context.RedirectUri))
        {
            context.SetRedirectUri(DefaultRedirectUri);
        }

        if (ValidateRedirectUri(context.RedirectUri))
        {
            // Store a property in the transaction indicating that the redirect URI was already
            // validated by the core validation logic and doesn't need to be checked again.
            context.Transaction.Properties[RedirectUriValidatedProperty] = true;
        }
        else
        {
            context.Logger.LogInformation("Invalid redirect_uri for public client application: {RedirectUri}",
                context.RedirectUri);

            // Rejecting ends the request with invalid_request, so later handlers do not run for
            // it.
            context.Reject(
                error: OpenIddictConstants.Errors.InvalidRequest,
                description: "The specified 'redirect_uri' is not allowed for public client applications");
            return;
        }
    }

	public bool ValidateRedirectUri(string uriString)
	{
		// Throws UriFormatException on relative or malformed input.
		var uri = new Uri(uriString);
		if (AllowedRedirectUriSchemes.Any(s => string.Equals(s, uri.Scheme, StringComparison.Ordinal)) &&
		    AllowedRedirectUriHosts.Any(h => string.Equals(h, uri.Host, StringComparison.Ordinal)))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Scoped, so each request gets its own application manager.
	/// </summary>
	public static OpenIddictServerHandlerDescriptor Descriptor { get; }
		= OpenIddictServerHandlerDescriptor.CreateBuilder<OpenIddictServerEvents.ValidateAuthorizationRequestContext>()
			.UseScopedHandler<HandlePublicClientAuthorizationCodeFlowUsage>()
			.SetOrder(Order)
			.SetType(OpenIddictServerHandlerType.Custom)
			.Build();
}
