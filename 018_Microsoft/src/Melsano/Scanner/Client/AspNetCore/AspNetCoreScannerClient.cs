using System;
using System.Linq;
using System.Net.Http;
using Melsano.Scanner.Client;
using Melsano.Scanner.Client.AspNetCore;
using Microsoft.Extensions.Options;

namespace Melsano.Scanner.Client.AspNetCore
{
    /// <summary>
    /// Provides a Scanner API client that reads its settings from the configured options.
    /// </summary>
    internal class AspNetCoreScannerClient : BaseScannerClient
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="httpClient">The configured httpclient.</param>
        /// <param name="options">The configured option accessor.</param>
        public AspNetCoreScannerClient(HttpClient httpClient, IOptions<ScannerOptions> options) : base(httpClient, () => getOptions(options))
        {
        }

        /// <summary>
        /// Runs inside the delegate passed to the base class, so the Enabled check happens whenever
        /// the base asks for options, not at construction; a disabled integration still resolves
        /// but fails on use.
        /// </summary>
        private static ScannerOptions getOptions(IOptions<ScannerOptions> optionsAccessor)
        {
            // Value is built once per container and cached, so later changes to bound
            // configuration are not seen.
            var options = optionsAccessor.Value;
            if(!options.Enabled)
                throw new InvalidOperationException($"The Scanner API integration is disabled");
            return options;
        }
    }
}
