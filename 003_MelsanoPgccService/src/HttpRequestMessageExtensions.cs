/*
 * Fluent helpers for building provider HTTP requests; each one changes the given request and
 * returns it, so calls can be chained.
 */
using System.Net.Http;
using System.Text;

namespace Melsano.PgccService
{
	internal static class HttpRequestMessageExtensions
	{
		public static HttpRequestMessage WithJsonContent<T>(this HttpRequestMessage request,  T content)
		{
			// Serializes through PgccServiceUtil.SerializeJson and sends the body as UTF-8 with an
			// application/json content type, replacing any earlier content.
			request.Content = new StringContent(PgccServiceUtil.SerializeJson(content), Encoding.UTF8, "application/json");
			return request;
		}

		public static HttpRequestMessage AddHeader(this HttpRequestMessage request, string name, string value)
		{
			request.Headers.Add(name, value);
			return request;
		}
	}
}
