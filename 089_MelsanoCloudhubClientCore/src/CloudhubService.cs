using Melsano.Cloudhub.Client;
using Microsoft.Extensions.Options;
using System.Net.Http;

namespace Melsano.Cloudhub.ClientCore
{
    /// <summary>
    /// A client service for the Melsano Cloudhub API.
    /// </summary>
    public class CloudhubService : CloudhubClient, ICloudhubService
    {
        /// <summary>
        /// Both delegates defer work: options are read and an HTTP client is created each time the
        /// base invokes them, not once here.
        /// </summary>
        public CloudhubService(IOptions<CloudhubOptions> options, IHttpClientFactory httpClientFactory)
            : base(() => options.Value, () => httpClientFactory.CreateClient(typeof(CloudhubService).FullName))
        { }
    }
}
