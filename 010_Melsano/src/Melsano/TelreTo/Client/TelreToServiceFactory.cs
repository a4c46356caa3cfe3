/*
 * Builds clients from an endpoint and API key or from a full TelreToOptions object. The string and
 * Uri overloads fill a new TelreToOptions and forward to the options overload, which wraps a fresh
 * HttpClient in a TelreToHttpClient given a delegate returning that options instance.
 */
using System;
using System.Net.Http;

namespace Melsano.TelreTo.Client
{
    public static class TelreToServiceFactory
    {

        public static ITelreToService GetService(string endpoint, string apiKey)
        {
            return GetService(new TelreToOptions { Endpoint = endpoint, ApiKey = apiKey });
        }

        public static ITelreToService GetService(Uri endpoint, string apiKey)
        {
            // AbsoluteUri turns the Uri into a string; a null Uri throws here.
            return GetService(new TelreToOptions { Endpoint = endpoint.AbsoluteUri, ApiKey = apiKey });
        }

        public static ITelreToService GetService(TelreToOptions options)
        {
            // Each call creates a new HttpClient and service; nothing is cached between calls.
            return new TelreToService(new TelreToHttpClient(new HttpClient(), () => options));
        }

        public static IRestBioService GetBioService(string endpoint, string apiKey)
        {
            return GetBioService(new TelreToOptions { Endpoint = endpoint, ApiKey = apiKey });
        }

        public static IRestBioService GetBioService(Uri endpoint, string apiKey)
        {
            return GetBioService(new TelreToOptions { Endpoint = endpoint.AbsoluteUri, ApiKey = apiKey });
        }

        public static IRestBioService GetBioService(TelreToOptions options)
        {
            // Same TelreToService type as GetService, only exposed through the bio interface.
            return new TelreToService(new TelreToHttpClient(new HttpClient(), () => options));
        }
    }
}
