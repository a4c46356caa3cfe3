/*
 * Adapts the TelreTo service for dependency injection, receiving its HttpClient and options from
 * the container.
 */
using Melsano.TelreTo.Client;
using System.Net.Http;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    internal class NetCoreTelreToService : TelreToService
    {
        /// <summary>
        /// The base receives a delegate, so options.Value is read only when the base invokes it.
        /// </summary>
        public NetCoreTelreToService(
                    HttpClient httpClient,
                    IOptions<TelreToOptions> options) : base(httpClient, (() => options.Value))
        {
        }
    }
}
