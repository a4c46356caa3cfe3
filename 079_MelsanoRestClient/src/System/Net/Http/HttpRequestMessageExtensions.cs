/*
 * Fluent extension methods that set the method, body or a header on an HttpRequestMessage and
 * return the same request, so calls can be chained after it is created.
 */
using System.Net.Http.Formatting;
using System.Security.Cryptography;

namespace System.Net.Http
{
    public static class HttpRequestMessageExtensions
    {
        public static HttpRequestMessage WithJsonContent<T>(this HttpRequestMessage request, T content)
        {
            // A new JsonMediaTypeFormatter per call wraps the value in ObjectContent, which
            // serializes it when the request is sent.
            var formatter = new JsonMediaTypeFormatter();
            request.Content = new ObjectContent<T>(content, formatter);
            return request;
        }

        public static HttpRequestMessage WithContent(this HttpRequestMessage request, HttpContent content)
        {
            request.Content = content;
            return request;
        }

        public static HttpRequestMessage WithByteArrayContent(this HttpRequestMessage request, byte[] content)
        {
            // Covers the whole array, so the hash below covers every byte.
            return WithByteArrayContent(request, content, 0, content.Length);
        }

        public static HttpRequestMessage WithByteArrayContent(this HttpRequestMessage request, byte[] content, int offset, int count)
        {
            var byteArrayContent = new ByteArrayContent(content, offset, count);
            // The Content-MD5 header is computed over exactly the bytes sent. Offset 2 and count 3
            // on a ten-byte array hash bytes 2 to 4 only. Offset and count must lie within the
            // array.
            byteArrayContent.Headers.ContentMD5 = MD5.Create().ComputeHash(content, offset, count);
            request.Content = byteArrayContent;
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
