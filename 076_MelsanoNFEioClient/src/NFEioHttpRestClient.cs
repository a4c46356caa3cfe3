/*
 * Turns an HTTP response into an NFEioClientException, reading the body only for 400 responses.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.RestClient;

namespace Melsano.NFEio.Client
{
    public class NFEioHttpRestClient : HttpRestClient
    {
        public NFEioHttpRestClient(
            Uri endpointUri,
            IRestExceptionBuilder exceptionBuilder,
            string authToken = null,
            TimeSpan? timeout = default(TimeSpan?),
            AuthTokenTypes authTokenType = default,
            Func<Uri, Task<string>> authenticationCallback = null,
            HttpClient httpClient = null) : base(endpointUri, exceptionBuilder, authToken, timeout, authTokenType, authenticationCallback, httpClient)
        {
        }

        protected override async Task<Exception> CreateExceptionAsync(HttpMethod verb, Uri uri,
            HttpResponseMessage httpResponse)
        {
            // A 400 response goes to the ExceptionBuilder passed at construction, which the
            // factory sets to NFEioRestExceptionBuilder, so the message is read from the body.
            if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                return await ExceptionBuilder.BuildExceptionAsync(verb, uri, httpResponse.Content).ConfigureAwait(false);
            }

            // Other statuses keep only the numeric code: 401 becomes InvalidApikey, while 404,
            // which has no member, prints as "404 " through ErrorModel.ToString.
            var error = new ErrorModel
            {
                ErrorCode = (ErrorCodes)httpResponse.StatusCode,
            };
            return new NFEioClientException(verb, uri, error);
        }
    }
}
