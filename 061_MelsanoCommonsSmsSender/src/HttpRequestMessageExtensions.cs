/*
 * Fluent helpers for building an HttpRequestMessage. Each one sets content or a header on the same
 * request and returns it, so calls can be chained.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender;

internal static class HttpRequestMessageExtensions
{
    /// <summary>
    /// Replaces any content already set.
    /// </summary>
    public static HttpRequestMessage WithContent(this HttpRequestMessage request, HttpContent content)
    {
        request.Content = content;
        return request;
    }

    public static HttpRequestMessage WithJsonContent<T>(this HttpRequestMessage request, T content)
    {
        // Serialized with Newtonsoft's default settings, encoded as UTF-8, with content type
        // application/json.
        request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        return request;
    }

    public static HttpRequestMessage AddHeader(this HttpRequestMessage request, string name, string value)
    {
        // This writes to the request header collection, which rejects content headers such as
        // Content-Type.
        request.Headers.Add(name, value);
        return request;
    }
}
