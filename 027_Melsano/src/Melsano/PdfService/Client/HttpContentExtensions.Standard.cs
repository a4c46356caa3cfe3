/*
 * Deserializes HTTP response bodies through one shared formatter collection that holds only a JSON
 * formatter, built once in the static constructor and reused by every CustomReadAsAsync call.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Melsano.PdfService.Client
{
	internal static class HttpContentExtensions
	{
		static readonly MediaTypeFormatterCollection Formatters;

		public static async Task<T> CustomReadAsAsync<T>(
			this HttpContent content,
			CancellationToken cancellationToken = default)
		{
			return await content.ReadAsAsync<T>(Formatters, cancellationToken).ConfigureAwait(false);
		}

		static HttpContentExtensions()
		{
			Formatters = new MediaTypeFormatterCollection
			{
				new JsonMediaTypeFormatter
				{
					// Null JSON values are skipped, so the target property keeps its default
					// value.
					SerializerSettings = new JsonSerializerSettings
						{ NullValueHandling = NullValueHandling.Ignore }
				}
			};
		}
	}
}
