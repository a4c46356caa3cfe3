/*
 * Talks to a notary REST service to start notarizations and upload PDF files. Error replies from
 * the service become typed exceptions. NotaryClient builds its HttpRestClient from NotaryConfig
 * and passes itself as the exception builder, so a failed call surfaces as a FendavanException
 * that carries the service's error code. StartNotarizationAsync uses that code to skip exactly one
 * expected failure.
 */
using FendaVan.Servicos.Api;
using Melsano.RestClient;
using Melsano.Signer.Api.Notarize;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Classes
{
    public class NotaryClient : IRestExceptionBuilder
    {
        protected NotaryConfig Config;
        private readonly ILogger logger;

        protected HttpRestClient RestClient
        {
            get
            {
                // The client is built on the first access and then reused, so the config must
                // already be set when any request method first runs.
                if (restClient == null)
                {
                    var endpointUrl = Config.GetEndpointUrl();
                    // Passing this makes the client call BuildExceptionAsync for error replies,
                    // which is how the service's error body becomes an FendavanException.
                    restClient = new HttpRestClient(endpointUrl, this, Config.NotaryApplicationKey, null, AuthTokenTypes.JwtBearer);
                }

                return restClient;
            }
        }

        public NotaryClient(NotaryConfig notaryConfig, ILoggerFactory loggerFactory)
        {
            Config = notaryConfig;

            logger = loggerFactory.CreateLogger(GetType().FullName);
        }

        private HttpRestClient restClient;

        public async Task StartNotarizationAsync(StartNotarizationRequest request)
        {
            // Both endpoints come from the config, while RestClient was built from the separate
            // base endpoint URL.
            var uri = Config.GetStartNotarizationEndpoint().AbsoluteUri;

            try
            {
                var response = await RestClient.PostAsJsonAsync(uri, request);
                response.EnsureSuccessStatusCode();
            }
            catch (FendavanException fendavanException) when (fendavanException.Code == ErrorCodes.AlreadyNotarizing)
            {
                // Starting a notarization that is already running counts as success and is only
                // logged. Any other error code or exception type still propagates to the caller.
                logger.LogInformation($"Attempt to start the notarization of a document that already has an notarization procedure, SignerDocumentId - {request.SignerDocumentId}");
            }
        }

        public async Task<Guid> UploadDocumentAsync(Stream fileStream)
        {
            var uri = Config.GetUploadEndpoint().AbsoluteUri;

            // The stream is sent under the form field "file" with a fixed file name of "file.pdf",
            // whatever its real name.
            var content = new MultipartFormDataContent
            {
                { new StreamContent(fileStream), "file", "file.pdf" }
            };

            var response = await RestClient.PostAsync(uri, content);
            response.EnsureSuccessStatusCode();

            var uploadModel = await response.Content.ReadAsAsync<Melsano.Signer.Api.UploadModel>();

            // The id in the upload reply is turned into a Guid, so an id that is not in a Guid
            // format throws here.
            return new Guid(uploadModel.Id);
        }

        /// <summary>
        /// Reads the error reply body as an ErrorModel, so a non-JSON reply fails here instead of
        /// producing an FendavanException.
        /// </summary>
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            var error = await content.ReadAsAsyncP<ErrorModel>().ConfigureAwait(false);

            return new FendavanException(verb, uri, error);
        }
    }

    public class FendavanException : RestException
    {
        public string CodeStr { get; private set; }
        public ErrorCodes Code { get; private set; }
        public string ErrorMessage { get; private set; }

        public FendavanException(HttpMethod verb, Uri uri, ErrorModel errorModel) : base(formatMessage(errorModel), verb, uri)
        {
            CodeStr = errorModel.CodeStr;
            // Code is the typed value that exception filters test, as StartNotarizationAsync does
            // with AlreadyNotarizing.
            Code = errorModel.Code;
            ErrorMessage = errorModel.Message;
        }

        /// <summary>
        /// For example, CodeStr "E12" and Message "Bad file" give "Notary API error E12: Bad file".
        /// </summary>
        private static string formatMessage(ErrorModel errorModel) => $"Notary API error {errorModel.CodeStr}: {errorModel.Message}";
    }
}
