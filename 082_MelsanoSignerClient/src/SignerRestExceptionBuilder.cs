/*
 * Builds a SignerApiException from an error response by reading its body as an ErrorModel and
 * pairing it with the request's verb and URI.
 */
using Melsano.RestClient;
using Melsano.Signer.Api;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Signer.Client
{
    public class SignerRestExceptionBuilder : IRestExceptionBuilder
    {
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            // ConfigureAwait(false) resumes without the caller's synchronization context.
            ErrorModel error = await content.ReadAsAsyncP<Melsano.Signer.Api.ErrorModel>().ConfigureAwait(false);
            return new SignerApiException(verb, uri, error);
        }
    }
}
