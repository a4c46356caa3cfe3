/*
 * Reads HTTP response bodies as typed objects using a JSON formatter configured with the client's
 * shared serializer settings, so every response is parsed the same way.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Client;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Client
{
    internal static class HttpContentExtensions
    {
        /// <summary>
        /// Built once and shared by every call; it holds a single JSON formatter, so only JSON
        /// content can be read through it.
        /// </summary>
        private static readonly List<JsonMediaTypeFormatter> Formatters = new List<JsonMediaTypeFormatter> {
            new JsonMediaTypeFormatter
            {
                SerializerSettings = TelreToJsonSettings.CreateClientSettings()
            }
        };

        public static async Task<T> CustomReadAsAsync<T>(this HttpContent content, CancellationToken cancellationToken = default)
        {
            return await content.ReadAsAsync<T>(Formatters, cancellationToken);
        }
    }
}
