/*
 * Adds ReadAsAsyncP, which awaits the formatter-based ReadAsAsync<T> to turn an HttpContent body
 * into T.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.RestClient
{
    public static class HttpContentExtensionsPortable
    {
        public static async Task<T> ReadAsAsyncP<T>(this HttpContent content)
        {
            return await content.ReadAsAsync<T>();
        }
    }
}
