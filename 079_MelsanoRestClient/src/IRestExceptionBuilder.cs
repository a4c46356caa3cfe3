using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.RestClient
{
    /// <summary>
    /// Allows the client code to build exceptions given arbitrary status codes that should have custom error payloads.
    /// </summary>
    public interface IRestExceptionBuilder
    {
        /// <summary>
        /// Receives only the content, not the status code or headers.
        /// </summary>
        Task<Exception> BuildExceptionAsync(System.Net.Http.HttpMethod verb, Uri uri, HttpContent content);
    }
}
