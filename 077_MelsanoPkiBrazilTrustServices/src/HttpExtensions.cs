/*
 * Fluent helpers for building HttpRequestMessage objects and reading JSON replies with
 * Newtonsoft.Json. Each request helper changes the given request and returns that same instance,
 * so calls chain, for example WithMethod, then AddAccessToken, then WithJsonContent.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Pki.BrazilTrustServices {

	internal static class HttpExtensions {

		public static HttpRequestMessage WithJsonContent<T>(this HttpRequestMessage request, T content) {
			// Replaces any earlier content; the body is UTF-8 JSON sent with content type
			// application/json.
			request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
			return request;
		}

		public async static Task<T> ReadAsAsync<T>(this HttpContent content) {
			return JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync());
		}

		public static HttpRequestMessage AddHeader(this HttpRequestMessage request, string name, string value) {
			request.Headers.Add(name, value);
			return request;
		}

		public static HttpRequestMessage AddAccessToken(this HttpRequestMessage request, string accessToken) {
			return request.AddHeader("Authorization", $"Bearer {accessToken}");
		}

		public static HttpRequestMessage WithMethod(this HttpRequestMessage request, HttpMethod method) {
			request.Method = method;
			return request;
		}

	}
}
