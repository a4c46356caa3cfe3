/*
 * Adapts the AmpliaRegService base class to dependency injection by accepting options as IOptions
 * and forwarding the injected HttpClient and time provider.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Client;
using Melsano.RestClient;
using Microsoft.Extensions.Options;
using System.Net.Http;

namespace Microsoft.Extensions.DependencyInjection
{
    internal class NetCoreAmpliaRegService : AmpliaRegService
    {
        /// <summary>
        /// The lambda defers reading options.Value until the base class invokes the delegate,
        /// rather than at construction.
        /// </summary>
        public NetCoreAmpliaRegService(HttpClient httpClient, IOptions<AmpliaRegOptions> options, ITimeProvider timeProvider)
            : base(httpClient, () => options.Value, timeProvider)
        {
        }
    }
}
