using System;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace Melsano.Scanner.Client
{
    /// <summary>
    ///     FOR EXAMPLE & INTERNAL USE ONLY - IN PRODUCTION USE DEPENDENCY INJECTION OF SERVICE CLIENT
    ///     .NET-native client for Melsano Scanner Service API intended for integration within
    ///     non-ASP.NET applications such as WinForms or Console applications.
    ///
    ///     If building as an ASP.NET application we recommend using the Dependency Injection framework (see docs).
    /// </summary>
    /// <remarks>
    /// Auth to the service is configured via the endpoint and api key, which will be sent with every request.
    /// You need to get these values from the hosting application that is creating scan sessions.
    /// </remarks>
    public class ScannerClient : BaseScannerClient
    {
        /// <summary>
        /// Create a new ScannerClient instance.
        /// </summary>
        /// <param name="endpoint">URL of the service</param>
        /// <param name="apiKey">A valid API key that whitelists the caller</param>
        /// <param name="httpClient">Allows the main HttpClient dependency to be overridden, e.g. for logging</param>
        public ScannerClient (string endpoint, string apiKey, HttpClient httpClient = null)
            : this(new ScannerOptions { Endpoint = endpoint, ApiKey = apiKey }, httpClient)
        {
        }

        /// <summary>
        /// Create a new ScannerClient instance.
        /// </summary>
        /// <param name="options">Scanner service integration settings</param>
        /// <param name="httpClient">Allows the main HttpClient dependency to be overridden, e.g. for logging</param>
        public ScannerClient (ScannerOptions options, HttpClient httpClient = null)
            : base(httpClient ?? new HttpClient (), () => options)    {
        }
    }
}
