/*
 * Fluent helpers that set the content, method or a header on an HttpRequestMessage and return the
 * same request, so calls can be chained. Each content setter replaces any content already on the
 * request.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Melsano.Commons.Sms
{
	internal static class HttpRequestMessageExtensions
	{
		/// <summary>
		/// Sets the request content to one with the entity serialized as a UTF-8 JSON string
		/// </summary>
		public static HttpRequestMessage WithJsonContent<T>(this HttpRequestMessage request, T content)
		{
			request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

			return request;
		}

		public static HttpRequestMessage WithContent(this HttpRequestMessage request, HttpContent content)
		{
			request.Content = content;

			return request;
		}

		public static HttpRequestMessage WithByteArrayContent(this HttpRequestMessage request, byte[] content)
		{
			// Sends the whole array by passing offset 0 and the full length, so the MD5 covers
			// every byte.
			return request.WithByteArrayContent(content, 0, content.Length);
		}

		public static HttpRequestMessage WithByteArrayContent(this HttpRequestMessage request, byte[] content, int offset, int count)
		{
			var nc = new ByteArrayContent(content, offset, count);
			// The hash is taken over the same offset/count slice that becomes the body, so
			// Content-MD5 matches what is sent; offset 2 and count 3 hash bytes 2 to 4 only.
			nc.Headers.ContentMD5 = MD5.Create().ComputeHash(content, offset, count);

			request.Content = nc;

			return request;
		}

		public static HttpRequestMessage AddHeader(this HttpRequestMessage request, string name, string value)
		{
			request.Headers.Add(name, value);

			return request;
		}

		public static HttpRequestMessage WithMethod(this HttpRequestMessage request, HttpMethod method)
		{
			request.Method = method;

			return request;
		}
	}
}
