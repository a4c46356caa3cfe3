/*
 * Creates and keeps one authenticator per application id and credential, so later requests for the
 * same pair get the same instance and its token cache. App-key and certificate authenticators live
 * in separate dictionaries. Every authenticator shares the factory's options, HTTP client factory
 * and time provider, and gets a logger of its own type.
 */
using System.Collections.Concurrent;
using Melsano.Commons.NtpSync;
using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Extensions.Logging;
using IHttpClientFactory = Microsoft.IdentityModel.Clients.ActiveDirectory.IHttpClientFactory;

namespace Melsano.Amplia.Site.Services;

/// <inheritdoc />
public class AzureApiAuthenticatorFactory : IAzureApiAuthenticatorFactory
{
    /// <summary>
    /// The key is appId + ":" + credential, and keeping two dictionaries stops an app key and a
    /// thumbprint with the same text from sharing an authenticator.
    /// </summary>
    private readonly ConcurrentDictionary<string, IAzureApiAuthenticator> authenticatorsByAppKey = new();
    private readonly ConcurrentDictionary<string, IAzureApiAuthenticator> authenticatorsByCertificate = new();
    private readonly IOptions<AzureAuthenticationOptions> options;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILoggerFactory loggerFactory;
    private readonly ITimeProvider timeProvider;

    public AzureApiAuthenticatorFactory(IOptions<AzureAuthenticationOptions> options, IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory, ITimeProvider timeProvider)
    {
        this.options = options;
        this.httpClientFactory = httpClientFactory;
        this.loggerFactory = loggerFactory;
        this.timeProvider = timeProvider;
    }

    /// <inheritdoc />
    public IAzureApiAuthenticator GetAuthenticatorByAppKey(string appId, string appKey)
    {
        // Under concurrency GetOrAdd may run the lambda more than once, but only one instance is
        // stored and returned to every caller.
        return authenticatorsByAppKey.GetOrAdd(appId + ":" + appKey,
            k =>
            {
                var logger = loggerFactory.CreateLogger<AzureApiAuthenticatorByAppKey>();
                return new AzureApiAuthenticatorByAppKey(options, httpClientFactory, logger, timeProvider, appId, appKey);
            });
    }

    public IAzureApiAuthenticator GetAuthenticatorByCertificate(string appId, string certThumb)
    {
        return authenticatorsByCertificate.GetOrAdd(appId + ":" + certThumb,
            k =>
            {
                var logger = loggerFactory.CreateLogger<AzureApiAuthenticatorByCertificate>();
                return new AzureApiAuthenticatorByCertificate(options, httpClientFactory, logger, timeProvider, appId, certThumb);
            });
    }
}
