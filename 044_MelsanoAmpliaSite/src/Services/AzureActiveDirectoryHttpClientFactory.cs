using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Net.Http;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// <see cref="Microsoft.IdentityModel.Clients.ActiveDirectory.IHttpClientFactory"/> implementation that allows the AzureActiveDirectory's
/// <see cref="AuthenticationContext"/> to get named HttpClient instances.
/// </summary>
public class AzureActiveDirectoryHttpClientFactory : Microsoft.IdentityModel.Clients.ActiveDirectory.IHttpClientFactory
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;

    public AzureActiveDirectoryHttpClientFactory(System.Net.Http.IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }


    /// <summary>
    /// Returns an HttpClient that will be used to make HTTP requests.
    /// </summary>
    /// <returns><see cref="HttpClient"/></returns>
    public HttpClient GetHttpClient()
    {
        // Every client gets the same name, so any handler or timeout registered under this name
        // applies to all token requests made through the authentication context.
        return httpClientFactory.CreateClient("AzureActiveDirectoryHttpClientFactory");
    }
}
