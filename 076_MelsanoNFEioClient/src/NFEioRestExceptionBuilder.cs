/*
 * Builds the exception for 400 responses by reading a JSON body with a message key into an
 * ErrorModel.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.RestClient;
using Newtonsoft.Json;

namespace Melsano.NFEio.Client
{
    class NFEioErrorModel
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
    class NFEioRestExceptionBuilder : IRestExceptionBuilder
    {
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            // The code is always InvalidParameter here, whatever the body contains.
            var error = new ErrorModel()
            {
                ErrorCode = ErrorCodes.InvalidParameter,
            };
            var model = await content.ReadAsAsyncP<NFEioErrorModel>().ConfigureAwait(false);
            // A null model leaves ErrorMessage null, so ToString prints only the code.
            error.ErrorMessage = model?.Message;
            return new NFEioClientException(verb, uri, error);
        }
    }
}
