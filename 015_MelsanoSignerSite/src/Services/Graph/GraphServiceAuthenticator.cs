/*
 * Supplies app-only access tokens for Graph requests through the Kiota IAccessTokenProvider
 * contract. A confidential client using the client id and secret against the configured tenant's
 * authority is built only when the Graph configuration is enabled. Without it, every request
 * receives a null token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Melsano.Signer.Site.Services.Graph;

public class GraphServiceAuthenticator : IAccessTokenProvider
{
    private readonly IConfidentialClientApplication? confidentialClient;

    public GraphServiceAuthenticator(IOptions<GraphConfig> options)
    {
        if (options.Value.IsEnabled())
        {
            confidentialClient = ConfidentialClientApplicationBuilder
                .Create(options.Value.ClientId)
                .WithClientSecret(options.Value.ClientSecret)
                .WithAuthority($"https://login.microsoftonline.com/{options.Value.DomainName}/", true)
                .Build();
        }
    }

    /// <summary>
    /// Built with no host list, so it places no restriction on which hosts receive a token.
    /// </summary>
    public AllowedHostsValidator AllowedHostsValidator => new(null);

    public async Task<string?> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
    {
        if (confidentialClient == null)
            return null;
        // The .default scope asks for all application permissions granted to the app; MSAL returns
        // a cached token while it is still valid.
        var authenticationResult = await confidentialClient.AcquireTokenForClient(new List<string>() { "https://graph.microsoft.com/.default" }).ExecuteAsync(cancellationToken);
        return authenticationResult.AccessToken;
    }
}
