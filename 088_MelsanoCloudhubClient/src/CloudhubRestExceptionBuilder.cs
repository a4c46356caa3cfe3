using System;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.Cloudhub.Api;
using Melsano.RestClient;

namespace Melsano.Cloudhub.Client
{
    /// <summary>
    /// A custom exception builder converts specific responses from the API into specific/domain exceptions
    /// </summary>
    /// <seealso cref="Melsano.RestClient.IRestExceptionBuilder" />
    public class CloudhubRestExceptionBuilder : IRestExceptionBuilder
    {
        /// <summary>
        /// Builds an exception given the response
        /// </summary>
        /// <param name="verb">The verb.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            // The response body is expected to be an ErrorModel; a body that cannot be read that
            // way gives no CloudhubApiException with a code.
            var error = await HttpContentExtensionsPortable.ReadAsAsyncP<ErrorModel>(content).ConfigureAwait(false);

            // The exception is returned, not thrown, so the calling rest client decides when to
            // raise it.
            return new CloudhubApiException(verb, uri, error);
        }
    }
}
