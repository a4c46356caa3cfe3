/*
 * Sends biometric validation requests over HTTP and turns the JSON replies into typed results or
 * exceptions. Every public method builds its request through createHttpRequestAsync, which fetches
 * a bearer token, joins the URL from the options and serializes the body; HttpClient sends it, and
 * deserializeResponseAsync checks the status and parses the reply. One token is cached per
 * instance and renewed under a semaphore when it is missing or expired. Options are read on first
 * use, and that read throws if the integration is disabled or not configured.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Datavalid.Api;
using Melsano.Datavalid.Api.Authorization;
using Melsano.Datavalid.Api.Validation;
using Melsano.Datavalid.Api.Validation.V5;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Melsano.Datavalid.Client
{
    internal class DatavalidClient : IDatavalidService
    {
        protected readonly HttpClient HttpClient;
        protected Lazy<DatavalidOptions> Options { get; }
        
        /// <summary>
        /// Used both for request bodies and for parsing replies: property names map to snake_case
        /// (AccessToken to access_token), null properties are left out, and dates use yyyy-MM-dd.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd",
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            },
            Formatting = Formatting.None
        };

        /// <summary>
        /// Rebuilt from the options on every read: key and secret joined by a colon, UTF-8 encoded,
        /// then Base64, so key "a" and secret "b" give "YTpi".
        /// </summary>
        private string basicAuthorizationKey =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Options.Value.ConsumerKey}:{Options.Value.ConsumerSecret}"));

        /// <summary>
        /// Lets only one renewal run at a time, so callers that see an expired token together do
        /// not each request a new one.
        /// </summary>
        private readonly SemaphoreSlim bearerTokenSemaphore = new SemaphoreSlim(1,1);
        private BearerToken bearerToken;
        
        internal DatavalidClient(HttpClient httpClient, Func<DatavalidOptions> optionsAccessor)
        {
            HttpClient = httpClient;
            // Lazy defers CheckEnabled to the first request, so construction never throws; in the
            // default Lazy mode a thrown exception is cached and rethrown on every later access.
            Options = new Lazy<DatavalidOptions>(() => optionsAccessor().CheckEnabled());
        }

        /// <summary>
        /// The route lands under the plan prefix, so "pf-face" becomes
        /// {Endpoint}/{PlanPrefix}/v2/validate/pf-face.
        /// </summary>
        private async Task<ValidationResponse> sendV2ValidationRequestAsync(string route, string cpf, BaseValidationRequest request, string requestTag = null, string traceId = null)
        {
            var payload = new BiometricServiceRequest(cpf, request);
            
            var httpRequestMessage =
                await createHttpRequestAsync(HttpMethod.Post, $"v2/validate/{route}", payload, requestTag, traceId);

            var message = await HttpClient.SendAsync(httpRequestMessage);

            return await deserializeResponseAsync<ValidationResponse>(message);
        }
        
        private async Task<ValidationResponseV3> sendV3ValidationRequestAsync(string route, string cpf, BaseValidationRequest request, string requestTag = null, string traceId = null)
        {
            var payload = new BiometricServiceRequest(cpf, request);
            
            var httpRequestMessage =
                await createHttpRequestAsync(HttpMethod.Post, $"v3/validate/{route}", payload, requestTag, traceId);

            var message = await HttpClient.SendAsync(httpRequestMessage);

            return await deserializeResponseAsync<ValidationResponseV3>(message);
        }

        public Task<ValidationResponse> ValidateAsync(string cpf, ValidationRequest request, string requestTag = null, string traceId = null) =>
            sendV2ValidationRequestAsync("pf-imagem", cpf, request, requestTag, traceId);
        
        public Task<ValidationResponse> ValidateFaceAsync(string cpf, FaceValidationRequest request, string requestTag = null, string traceId = null) =>
            sendV2ValidationRequestAsync("pf-face", cpf, request, requestTag, traceId);
        
        public Task<ValidationResponseV3> ValidateV3Async(string cpf, ValidationRequestV3 request, string requestTag = null, string traceId = null) =>
            sendV3ValidationRequestAsync("pf-facial-digital", cpf, request, requestTag, traceId);
        
        public Task<ValidationResponseV3> ValidateFaceV3Async(string cpf, FaceValidationRequestV3 request, string requestTag = null, string traceId = null) =>
            sendV3ValidationRequestAsync("pf-facial", cpf, request, requestTag, traceId);

        /// <summary>
        /// The v5 body is serialized as given, without the cpf wrapper that v2 and v3 use.
        /// </summary>
        public async Task<ValidationResponseV5> ValidateV5Async(ValidationRequestV5 request, string requestTag = null, string traceId = null)
        {
            var httpRequestMessage =
                await createHttpRequestAsync(HttpMethod.Post, "v5/validate/pf-facial", request, requestTag, traceId);

            var message = await HttpClient.SendAsync(httpRequestMessage);

            return await deserializeResponseAsync<ValidationResponseV5>(message);
        }

        
        private async Task<string> getTokenAsync()
        {
            // A valid cached token is returned without touching the semaphore; only a missing or
            // expired one triggers renewal.
            if (bearerToken?.Valid != true)
            {
                await renewBearerTokenAsync();
            }
            
            return bearerToken.Token;
        }
        
        private async Task renewBearerTokenAsync()
        {
            await bearerTokenSemaphore.WaitAsync();

            try
            {
                // Another caller may have renewed while this one waited, so the check is repeated
                // under the semaphore to skip a second token request.
                if (bearerToken?.Valid is true)
                {
                    return;
                }
                
                // The token route sits directly under Endpoint, without the plan prefix, and uses
                // Basic authentication with the client_credentials grant.
                var request = new HttpRequestMessage(HttpMethod.Post, $"{Options.Value.Endpoint}/token")
                {
                    Content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("grant_type", "client_credentials")
                    })
                }.AddHeader("Authorization", "Basic " + basicAuthorizationKey);

                var message = await HttpClient.SendAsync(request);

                var response = await deserializeResponseAsync<TokenResponse>(message);

                // Replaced only after a successful parse; if sending or parsing throws, the old
                // token stays and the finally still releases the semaphore.
                bearerToken = new BearerToken(response.AccessToken, response.ExpiresIn);
            }
            finally
            {
                bearerTokenSemaphore.Release();
            }
        }
        
        private async Task<HttpRequestMessage> createHttpRequestAsync(HttpMethod method, string route, object content = null, string requestTag = null, string traceId = null)
        {
            var bearer = await getTokenAsync();

            // The tag and trace id headers are added only when they are not blank.
            var message = new HttpRequestMessage(method, $"{Options.Value.Endpoint}/{Options.Value.PlanPrefix}/{route}")
                .WithBearerToken(bearer)
                .WithRequestTag(requestTag)
                .WithRequestTraceId(traceId);

            if (content is not null)
            {
                var contentString = JsonConvert.SerializeObject(content, serializerSettings);
                message.Content = new StringContent(contentString, Encoding.UTF8, "application/json");
            }

            return message;
        }

        private async Task<T> deserializeResponseAsync<T>(HttpResponseMessage message)
        {
            await checkResponseAsync(message);
            var content = await message.Content.ReadAsStringAsync();
            try
            {
                return JsonConvert.DeserializeObject<T>(content, serializerSettings);
            }
            catch (Exception ex)
            {
                // Any parse failure becomes a FormatException whose message carries the raw body.
                throw new FormatException("Error deserializing Datavalid response: " + content, ex);
            }
        }
        
        private async Task checkResponseAsync(HttpResponseMessage message)
        {
            if (message.IsSuccessStatusCode)
            {
                return;
            }

            DatavalidException ex = null;

            try
            {
                var content = await message.Content.ReadAsStringAsync();

                // Built before the violations are parsed, so a failure there still leaves an
                // exception that carries the body.
                ex = new DatavalidException(message.RequestMessage!.Method, message.RequestMessage!.RequestUri!, message.StatusCode, content);

                if (message.StatusCode == HttpStatusCode.UnprocessableEntity)
                {
                    // Parsed with default Json.NET settings, not the shared snake_case ones.
                    ex.Violations = JsonConvert.DeserializeObject<List<Violation>>(content);
                }
                
            }
            finally
            {
                // Because this throw sits in finally, a DatavalidException always leaves this
                // method: if reading the body failed, ex is null and one without content is
                // thrown; if parsing the violations failed, ex is thrown without violations.
                throw ex ?? new DatavalidException(message.RequestMessage!.Method, message.RequestMessage!.RequestUri!, message.StatusCode);
            }
        }
    }
}
