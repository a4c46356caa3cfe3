/*
 * Gets Azure Active Directory access tokens through ADAL and caches them per authenticator
 * instance. The base class keys each token by authority, resource and scope, and reuses it until
 * it is near expiry. Otherwise it builds an AuthenticationContext and asks the subclass for a
 * fresh token. One subclass authenticates with an application id and key. The other uses a
 * certificate that it finds by thumbprint in the current user's personal store. The factory
 * interface declared here hands out these authenticators for a given credential pair.
 */
using System.Collections.Concurrent;
using System.Text;
using Melsano.Commons.NtpSync;
using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using IHttpClientFactory = Microsoft.IdentityModel.Clients.ActiveDirectory.IHttpClientFactory;

namespace Melsano.Amplia.Site.Services;

public interface IAzureApiAuthenticatorFactory
{
    IAzureApiAuthenticator GetAuthenticatorByAppKey(string appId, string appKey);

    IAzureApiAuthenticator GetAuthenticatorByCertificate(string appId, string certThumb);
}

/// <summary>
/// Obtains access tokens required to work with Amplia.Api Azure endpoints
/// </summary>
public interface IAzureApiAuthenticator
{
    /// <summary>
    /// Obtains an access token for the Amplia.Api that is needed to access the Azure endpoints
    /// </summary>
    /// <returns>The JWT access token</returns>
    Task<string> GetAccessTokenAsync(string authority, string resource, string scope);
}

public abstract class BaseAzureApiAuthenticator : IAzureApiAuthenticator
{
    private readonly IOptions<AzureAuthenticationOptions> options;
    private readonly IHttpClientFactory httpClientFactory;
    protected readonly ILogger Logger;
    private readonly ITimeProvider timeProvider;
    /// <summary>
    /// Holds one token per cache key, and each authenticator instance has its own cache, so tokens
    /// from different credentials never mix.
    /// </summary>
    private readonly ConcurrentDictionary<string, CachedToken> cachedTokens = new();

    private static readonly Encoding TextEncoding = Encoding.UTF8;

    public BaseAzureApiAuthenticator(IOptions<AzureAuthenticationOptions> options, IHttpClientFactory httpClientFactory, ILogger logger, ITimeProvider timeProvider)
    {
        this.options = options;
        this.httpClientFactory = httpClientFactory;
        Logger = logger;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Obtains an access token for the Amplia.Api that is needed to access the Azure endpoints
    /// </summary>
    /// <returns>The JWT access token</returns>
    public async Task<string> GetAccessTokenAsync(string authority, string resource, string scope)
    {
        Logger.LogTrace("Azure API access token requested");

        // Each part is Base64-encoded so that a ':' inside a value cannot make two different
        // triples produce the same key, and null is treated as empty. For example, authority "a",
        // resource "b" and scope null give "YQ==:Yg==:".
        string cachedTokenId = $"{Convert.ToBase64String(TextEncoding.GetBytes(authority ?? ""))}:{Convert.ToBase64String(TextEncoding.GetBytes(resource ?? ""))}:{Convert.ToBase64String(TextEncoding.GetBytes(scope ?? ""))}";

        if (cachedTokens.TryGetValue(cachedTokenId, out var cachedToken))
        {
            //check it token is not about to expire
            if (timeProvider.Now < (cachedToken.ExpiresOn - options.Value.TokenValidityLimit))
            {
                Logger.LogTrace("Returning cached access token with remaining validity of {AccessTokenRemainingMinutes} minutes",
                    (cachedToken.ExpiresOn - timeProvider.Now).TotalMinutes.ToString("F1"));
                return cachedToken.Token;
            }
        }

        Logger.LogTrace("Acquiring access token");
        
        // A new context is built for each acquisition. It uses ADAL's shared default token cache,
        // the injected HttpClient factory, and the configured ValidateAuthority flag.
        var context = new AuthenticationContext(authority,
            options.Value.ValidateAuthority, TokenCache.DefaultShared, httpClientFactory);

        // The subclass decides which credential is sent.
        var authResult = await this.RequestAccessTokenAsync(context, resource, scope);

        // A null result throws and leaves the cache untouched, so the next call tries again.
        if (authResult is null)
        {
            throw new InvalidOperationException("Failed to obtain the JWT token");
        }
        Logger.LogDebug($"Access token acquired, expires on {authResult.ExpiresOn}");

        // If two callers miss the cache for the same key at the same time, both acquire a token
        // and the later write stays in the cache.
        cachedToken = new CachedToken
        {
            Token = authResult.AccessToken,
            ExpiresOn = authResult.ExpiresOn
        };

        //store in cache, per resource
        cachedTokens.AddOrUpdate(cachedTokenId, cachedToken,
            (k, v) => cachedToken);

        return authResult.AccessToken;
    }

    /// <summary>
    /// Implementations must return the ADAL result for the resource. The base class reads
    /// AccessToken and ExpiresOn from it.
    /// </summary>
    protected abstract Task<AuthenticationResult> RequestAccessTokenAsync(AuthenticationContext authContext, string resource, string scope);

    private class CachedToken
    {
        public string Token { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }
}

/// <summary>
/// Authenticates with a client id and key pair held for the lifetime of the instance.
/// </summary>
public class AzureApiAuthenticatorByAppKey : BaseAzureApiAuthenticator
{
    private readonly string appId;
    private readonly string appKey;

    public AzureApiAuthenticatorByAppKey(IOptions<AzureAuthenticationOptions> options, IHttpClientFactory httpClientFactory,
        ILogger<AzureApiAuthenticatorByAppKey> logger, ITimeProvider timeProvider, string appId, string appKey)
        : base(options, httpClientFactory, logger, timeProvider)
    {
        this.appId = appId;
        this.appKey = appKey;
    }

    protected override async Task<AuthenticationResult> RequestAccessTokenAsync(AuthenticationContext authContext, string resource, string scope)
    {
        // The credential is rebuilt on every acquisition from the stored id and key.
        var credentials = new ClientCredential(appId, appKey);

        return await authContext.AcquireTokenAsync(resource, credentials);
    }
}

/// <summary>
/// Authenticates with a certificate found by its thumbprint in the current user's personal store.
/// </summary>
public class AzureApiAuthenticatorByCertificate : BaseAzureApiAuthenticator
{
    private readonly string appId;
    private readonly string certThumb;

    public AzureApiAuthenticatorByCertificate(IOptions<AzureAuthenticationOptions> options, IHttpClientFactory httpClientFactory,
        ILogger<AzureApiAuthenticatorByCertificate> logger, ITimeProvider timeProvider, string appId, string certThumb)
        : base(options, httpClientFactory, logger, timeProvider)
    {
        this.appId = appId;
        this.certThumb = certThumb;
    }

    protected override async Task<AuthenticationResult> RequestAccessTokenAsync(AuthenticationContext authContext, string resource, string scope)
    {
        X509Certificate2 certificate;
        // The store is opened read-only on each acquisition, and the using block closes it
        // afterwards. Because validOnly is false, expired or untrusted certificates also match the
        // thumbprint.
        using (X509Store certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser))
        {
            certStore.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCollection = certStore.Certificates.Find(
                X509FindType.FindByThumbprint, certThumb, validOnly: false);

            // Get the first certificate with the thumbprint
            if (certCollection.Count == 0)
                throw new Exception("No certificate was found with thumbprint \"" + certThumb + "\" on the current user's personal certificate store");

            // When several certificates match, only the first one is used.
            certificate = certCollection[0];
        }
        // The certificate is paired with the application id so that ADAL can sign a client
        // assertion instead of sending a key.
        var assertion = new ClientAssertionCertificate(appId, certificate);

        return await authContext.AcquireTokenAsync(resource, assertion);
    }
}
