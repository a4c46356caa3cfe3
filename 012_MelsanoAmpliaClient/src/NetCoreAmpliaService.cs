/*
 * Feeds AmpliaService from injected IOptions, reading options.Value whenever the options delegate
 * runs.
 */
using System.Net.Http;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Client
{
    internal class NetCoreAmpliaService : AmpliaService
    {
        public NetCoreAmpliaService(HttpClient httpClient, IOptions<AmpliaOptions> options)
            : base(httpClient, () => options.Value)
        {
        }
    }
}
