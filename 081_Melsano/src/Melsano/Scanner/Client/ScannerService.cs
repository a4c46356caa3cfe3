using Microsoft.Extensions.Options;
using System.Net.Http;

namespace Melsano.Scanner.Client
{
    /// <summary>
    ///     FOR INTERNAL USE ONLY
    ///     .NET-native client for Melsano Scanner Service API intended for integration within 
    ///     ASP.NET applications via built-in dependency injection support.
    /// </summary>
    /// <remarks>
    ///     Auth is configured via the options object and is sent with every request.
    ///     You need to get this value from the hosting application that is creating scan sessions.
    /// </remarks>
    internal class ScannerService : BaseScannerClient
    {
        /// <summary>
        /// options.Value is read only on first use, through the lazy Options property of the base
        /// class.
        /// </summary>
        public ScannerService(HttpClient httpClient, IOptions<ScannerOptions> options) : base(httpClient, () => options.Value)
        {
        }
    }
}
