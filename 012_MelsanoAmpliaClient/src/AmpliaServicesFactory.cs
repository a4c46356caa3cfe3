using System;
using System.Net.Http;
using Melsano.Amplia.Api;
using Melsano.Amplia.Client.CertificateManagement;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Allows constructing the Amplia services supported by the client.
    /// </summary>
    public static class AmpliaServicesFactory
    {
        /// <summary>
        /// Returns a service that gives access to all APIs available.
        /// </summary>
        /// <param name="endpoint">The URI of the Amplia service.</param>
        /// <param name="apiKey">The API key provided to authenticate requests.</param>
        /// <param name="httpClient">Optional HTTP client instance to use. If not provided, a new instance is created.</param>
        /// <returns>An instance of the Amplia service so that the application can communicate with it.</returns>
        public static IAmpliaService GetService(string endpoint, string apiKey, HttpClient httpClient = null)
        {
            // The string is stored as given; it is not checked here, so a malformed address only
            // fails once a request is built.
            var options = new AmpliaOptions { Endpoint = endpoint, ApiKey = apiKey };
            return getService(httpClient, options);
        }

        /// <summary>
        /// Returns a service that gives access to all APIs available.
        /// </summary>
        /// <param name="endpoint">The URI of the Amplia service.</param>
        /// <param name="apiKey">The API key provided to authenticate requests.</param>
        /// <param name="httpClient">Optional HTTP client instance to use. If not provided, a new instance is created.</param>
        /// <returns>An instance of the Amplia service so that the application can communicate with it.</returns>
        public static IAmpliaService GetService(Uri endpoint, string apiKey, HttpClient httpClient = null)
        {
            // AbsoluteUri gives the normalized, escaped form; a null endpoint throws a
            // NullReferenceException here rather than an argument error.
            var options = new AmpliaOptions { Endpoint = endpoint.AbsoluteUri, ApiKey = apiKey };
            return getService(httpClient, options);
        }

        /// <summary>
        /// Returns a service that gives access to all APIs available.
        /// </summary>
        /// <param name="options">Options to use when communicating with Amplia.</param>
        /// <param name="httpClient">Optional HTTP client instance to use. If not provided, a new instance is created.</param>
        /// <returns>An instance of the Amplia service so that the application can communicate with it.</returns>
        public static IAmpliaService GetService(AmpliaOptions options, HttpClient httpClient = null)
        {
            // The options object is captured, not copied, so changes made to it later are seen by
            // every request of the returned service.
            return getService(httpClient, options);
        }

        /// <summary>
        /// Returns a service that only gives access to APIs related to certificate management.
        /// </summary>
        /// <param name="options">Options to use when communicating with Amplia.</param>
        /// <param name="httpClient">Optional HTTP client instance to use. If not provided, a new instance is created.</param>
        /// <returns>An instance of the Amplia certificate management service so that the application can communicate with it.</returns>
        public static IAmpliaCertificateManagementService GetCertificateManagementService(AmpliaOptions options, HttpClient httpClient = null)
        {
            // Wraps a full service, so the certificate management service shares the same HTTP
            // client and options.
            return new AmpliaCertificateManagementService(getService(httpClient, options));
        }

        /// <summary>
        /// Every public factory method funnels through here so the client and options handling
        /// stays the same across overloads.
        /// </summary>
        private static AmpliaService getService(HttpClient httpClient, AmpliaOptions options)
        {
            // A new HttpClient is created per call when none is given; callers creating many
            // services should pass a shared one to avoid exhausting sockets.
            return new AmpliaService(httpClient ?? new HttpClient(), () => options);
        }
    }
}
