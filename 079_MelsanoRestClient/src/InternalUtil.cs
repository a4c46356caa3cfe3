using System.Net;

namespace Melsano.RestClient
{
    /// <summary>
    /// The same as the <see cref="RestClientUtil"/> class, except this utility class is to be used internally.
    /// The <see cref="RestClientUtil"/> class provides a filtered/stable set of methods that client code can use.
    /// </summary>
    internal static class InternalUtil
    {
        /// <summary>
        /// Wrapper for the built in <see cref="string.IsNullOrWhiteSpace(string)"/> method.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNullOrWhiteSpace(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }
        
        /// <summary>
        /// The range is inclusive, so 204 is success while 199 and 304 are not. Informational and
        /// redirect codes therefore reach the error handling in CheckResponse.
        /// </summary>
        public static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            return (int)statusCode >= 200 && (int)statusCode <= 299;
        }
    }
}
