/*
 * Builds audit service instances without a dependency injection container. The string and Uri
 * overloads wrap their arguments in AuditOptions. The options overload creates an HttpClient over
 * AuditHttpMessageHandler with a no-op logger. All three end in the overload that constructs
 * AuditService with a shared system time provider.
 */
using System;
using System.Net.Http;
using Melsano.Abstractions;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

// ReSharper disable once CheckNamespace
namespace Melsano.Audit.Client
{
    public static class AuditServiceFactory
    {
        private static Lazy<SystemTimeProvider> systemTimeProvider = new Lazy<SystemTimeProvider>();
        
        public static IAuditService GetService(string endpoint, string apiKey)
        {
            return GetService(new AuditOptions
            {
                Endpoint = endpoint,
                ApiKey = apiKey
            });
        }
        
        public static IAuditService GetService(Uri endpoint, string apiKey)
        {
            return GetService(new AuditOptions
            {
                Endpoint = endpoint.AbsoluteUri,
                ApiKey = apiKey
            });
        }

        public static IAuditService GetService(AuditOptions options)
        {
            // A new handler and HttpClient are created on each call, so thumbprint pinning
            // applies, but its warnings go to a logger that discards them.
            var httpClient = new HttpClient(new AuditHttpMessageHandler(
                new OptionsWrapper<AuditOptions>(options), 
                NullLogger<AuditHttpMessageHandler>.Instance));
            
            return GetService(options, httpClient);
        }
        
        /// <summary>
        /// A caller-supplied HttpClient bypasses AuditHttpMessageHandler, so the certificate
        /// options only take effect if that client's own handler applies them.
        /// </summary>
        public static IAuditService GetService(AuditOptions options, HttpClient httpClient)
        {
            return new AuditService(httpClient,
                new OptionsWrapper<AuditOptions>(options),
                systemTimeProvider.Value);
        }
    }
}
