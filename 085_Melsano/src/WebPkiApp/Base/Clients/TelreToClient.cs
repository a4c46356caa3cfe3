/*
 * Drives a pending-signature exchange identified by a token: fetch the certificate for the token,
 * post a certificate for it, and post the finished signature. Each call builds its address from an
 * optional base URL, sends JSON built from a request object, and passes the response through
 * HandleResponse. HandleResponse returns the body on success and turns any failure status into an
 * exception. All calls share one HttpClient held by the single instance.
 */
using Melsano.WebPkiApp.Base;
using Melsano.WebPki.CommonApi;
using Melsano.WebPki.MobileSdk.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.WebPkiApp.Base.Clients
{
    public class TelreToClient
    {
        private static TelreToClient _instance;

        HttpClient client { get; set; }

        public static TelreToClient Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new TelreToClient();
                return _instance;
            }
        }
        
        private TelreToClient() => client = new HttpClient();

        /// <summary>
        /// BuildUri reads only the first entry, as the fallback base URL.
        /// </summary>
        static readonly string[] melsanoTelreToUrls =
        {
            "https://pki.rest/",
            "https://telreto.lanleno.com/",
            "https://telretobeta.azurewebsites.net/",
            "https://telreto.com/",
            "https://www.telreto.com/"
        };

        private static StringContent BuildContent(object content)
        {
            return new StringContent(content.ToJson(), Encoding.UTF8, "application/json");
        }

        private Uri BuildUri(string baseUrl, string action)
        {
            string effectiveBaseUrl = baseUrl;
            if (string.IsNullOrEmpty(effectiveBaseUrl))
                effectiveBaseUrl = melsanoTelreToUrls.First();

            var uri = new Uri(effectiveBaseUrl);
            uri = new Uri(uri, action);
            return uri;
        }

        private static async Task<string> HandleResponse(HttpResponseMessage httpResponse)
        {
            // The body is read before the status check so the error branches can parse it.
            string responseBody = await httpResponse.Content.ReadAsStringAsync();
            if (!httpResponse.IsSuccessStatusCode)
            {
                // For status 422, an ErrorModel whose Code equals the ValidationError name becomes
                // a ValidationException carrying its results. Any other 422 error throws a plain
                // Exception with the model's message.
                if ((int)httpResponse.StatusCode == 422)
                {
                    var errorModel = JsonConvert.DeserializeObject<ErrorModel>(responseBody, CommonUtil.JsonSerializerSettings);
                    if (errorModel.Code == WebPki.MobileSdk.Models.ErrorCodes.ValidationError.ToString())
                        throw new WebPki.MobileSdk.Models.ValidationException(new WebPki.MobileSdk.Models.ValidationResults(errorModel.ValidationResults));
                    throw new Exception(errorModel.Message);
                }
                else
                {
                    // For other failures, a non-empty message becomes a WebPkiException. Otherwise
                    // the status name is reported, for example "Server returned HTTP error
                    // NotFound".
                    var genericError = JsonConvert.DeserializeObject<GenericErrorModel>(responseBody, CommonUtil.JsonSerializerSettings);
                    if (!string.IsNullOrEmpty(genericError.Message))
                        throw new WebPkiException(genericError.Message);
                    else
                        throw new Exception($"Server returned HTTP error {httpResponse.StatusCode.ToString()}");
                }
            }
            return responseBody;
        }

        /// <summary>
        /// Errors throw before deserialization. On success, the body text is deserialized into T
        /// with Json.NET's default settings.
        /// </summary>
        private static async Task<T> HandleResponse<T>(HttpResponseMessage httpResponse)
        {
            var responseIgnored = await HandleResponse(httpResponse);
            return JsonConvert.DeserializeObject<T>(responseIgnored);
        }

        public async Task<GetPendingSignatureResponse> GetPendingSignatureCertificate(string token, string baseUrl = null)
        {
            return await HandleResponse<GetPendingSignatureResponse>(
                await client.GetAsync(BuildUri(baseUrl, $"Api/PendingSignatures/{token}/Certificate")));
        }

        public async Task<PostPendingSignatureCertificateResponse> PostPendingSignatureCertificate(string token, byte[] certificate, string baseUrl = null)
        {
            var request = new PostPendingSignatureCertificateRequest
            {
                Certificate = certificate
            };
            return await HandleResponse<PostPendingSignatureCertificateResponse>(
                await client.PostAsync(BuildUri(baseUrl, $"Api/PendingSignatures/{token}/Certificate"), BuildContent(request)));
        }

        /// <summary>
        /// The success body is discarded, but failure statuses still throw through HandleResponse.
        /// </summary>
        public async Task Sign(string token, byte[] signature, string baseUrl = null)
        {
            var request = new PostPendingSignatureRequest
            {
                Signature = signature
            };
            var responseIgnored = await HandleResponse(
                await client.PostAsync(BuildUri(baseUrl, $"Api/PendingSignatures/{token}"), BuildContent(request)));
        }
    }
}
