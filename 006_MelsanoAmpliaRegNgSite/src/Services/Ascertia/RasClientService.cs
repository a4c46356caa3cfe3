/*
 * Wraps the ADSS RAS REST service. Each public method builds a request model, fills in the
 * configured client id and calls getAsync or a postJsonAsync overload, and all of these lead into
 * sendAndCheckResponseAsync. That method sets up the shared HttpClient on first use, serializes
 * the body with Newtonsoft and logs bodies only when sensitive-data logging is on. It then passes
 * the response to AdssUtil.CheckResponse and deserializes the text. Most calls send no
 * Authorization header; login uses Basic credentials and credential listing uses a bearer client
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia
{
	public class RasClientService
    {
        private readonly RasClientAuthenticator clientAuthenticator;
        private readonly ILogger<RasClientService> logger;
        private readonly AscertiaAdssConfig adssConfig;
        private readonly GeneralConfig generalConfig;
        /// <summary>
        /// Its base address and no-cache header are set lazily by ensureClientIsConfigured, not in
        /// the constructor.
        /// </summary>
        private readonly HttpClient httpClient;

        public RasClientService(RasClientAuthenticator clientAuthenticator, ILogger<RasClientService> logger, IOptions<AscertiaAdssConfig> adssConfig, IOptions<GeneralConfig> generalConfig, HttpClient httpClient)
        {
            this.clientAuthenticator = clientAuthenticator;
            this.logger = logger;
            this.adssConfig = adssConfig.Value;
            this.generalConfig = generalConfig.Value;
            this.httpClient = httpClient;
        }

        /// <summary>
        /// Throws InvalidOperationException while ADSS is unconfigured, so no request is tried
        /// without an endpoint. The base address is set only once, and the early return matters
        /// because HttpClient refuses a change to BaseAddress after it has sent a request.
        /// </summary>
        private void ensureClientIsConfigured()
        {
            if (!adssConfig.IsConfigured())
            {
                throw new InvalidOperationException("Ascertia ADSS is not configured");
            }

            if (httpClient.BaseAddress != null)
            {
                return;
            }

            // Every request path here starts with '/', so it resolves against the root of this
            // endpoint's host and not any path the endpoint holds.
            httpClient.BaseAddress = new Uri(adssConfig.Endpoint);
            httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        }

        /// <summary>
        /// The body is httpContent if given, else jsonObj serialized as UTF-8 JSON, else nothing.
        /// The whole response is read as text first, so the debug log and the check both see it;
        /// callers asking for object discard the result.
        /// </summary>
        private async Task<T> sendAndCheckResponseAsync<T>(HttpMethod httpMethod, string path, object jsonObj = null, HttpContent httpContent = null, AuthenticationHeaderValue authenticationHeader = null, CancellationToken cancellationToken = default)
        {
            ensureClientIsConfigured();

            string jsonString = null;
            if (jsonObj != null)
            {
                jsonString = JsonConvert.SerializeObject(jsonObj);
            }

            var httpRequest = new HttpRequestMessage(httpMethod, path);
            httpRequest.Headers.Authorization = authenticationHeader;
            httpRequest.Content = httpContent ?? (jsonString is null ? null : new StringContent(jsonString, Encoding.UTF8, "application/json"));

            // Only the serialized jsonObj is logged, never a body passed as httpContent.
            if (generalConfig.EnableSensitiveDataLogging)
            {
                logger.LogDebug("{Method} Request being sent to '{RequestUri}'\n{Content}", httpRequest.Method, httpRequest.RequestUri,
                    jsonString);
            }
            var response = await httpClient.SendAsync(httpRequest, cancellationToken);
            var stringContent = await response.Content.ReadAsStringAsync(cancellationToken);

            if (generalConfig.EnableSensitiveDataLogging)
            {
                logger.LogDebug("{Method} Response received from '{RequestUri}'\n{stringContent}", httpRequest.Method, httpRequest.RequestUri,
                    stringContent);
            }
            // The response goes through AdssUtil.CheckResponse before its text is parsed as T.
            AdssUtil.CheckResponse(response, stringContent, logger, generalConfig.EnableSensitiveDataLogging);
            return JsonConvert.DeserializeObject<T>(stringContent);
       }

         private async Task<T> getAsync<T>(string path, CancellationToken cancellationToken = default)
        {
            return await sendAndCheckResponseAsync<T>(HttpMethod.Get, path, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// POST overload that takes an explicit Authorization header; login and credential listing
        /// use it.
        /// </summary>
        private async Task<T> postJsonAsync<T>(string path, object jsonObj, AuthenticationHeaderValue authenticationHeader = null, CancellationToken cancellationToken = default)
        {
            return await sendAndCheckResponseAsync<T>(HttpMethod.Post, path, jsonObj: jsonObj, authenticationHeader: authenticationHeader, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Matches every character that is neither '+' nor a digit: "+1 (555) 010-2000" becomes
        /// "+15550102000", and null or empty input is returned unchanged.
        /// </summary>
        private static readonly Regex phoneInputRegex = new Regex(@"[^+\d]");
        public static string FormatPhoneInputForAdss(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber)) return phoneNumber;
            return phoneInputRegex.Replace(phoneNumber, string.Empty);
        }
        /// <summary>
        /// Takes the token as its third parameter, so a call like postJsonAsync&lt;object&gt;(path,
        /// request, cancellationToken) binds here instead of treating the token as a header; it
        /// forwards the request with no Authorization header.
        /// </summary>
        private async Task<T> postJsonAsync<T>(string path, object jsonObj, CancellationToken cancellationToken = default)
        {
            return await postJsonAsync<T>(path, jsonObj, authenticationHeader: null, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Base64 of the UTF-8 text "user:password". A null, empty or whitespace user name throws
        /// ArgumentNullException, and a null password becomes empty: ("user", null) gives
        /// "dXNlcjo=" and ("user", "pw") gives "dXNlcjpwdw==".
        /// </summary>
        public static string EncodeBasicAuthenticationValue(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }

            password ??= "";

            var encoding = Encoding.UTF8;
            var source = string.Format("{0}:{1}", userName, password);
            return Convert.ToBase64String(encoding.GetBytes(source));
        }

        /// <summary>
        /// The JSON body carries the configured client id and secret, and the user's id and
        /// password go in the Basic header; the tokens are returned as received.
        /// </summary>
        public async Task<CscAuthenticationResponse> UserAuthenticationAsync(string userId, string password, CancellationToken cancellationToken = default)
        {
            var request = new CscAuthenticationRequest
            {
                ClientId = adssConfig.ClientId,
                ClientSecret = adssConfig.ClientSecret,
            };
            var authenticationHeader = new AuthenticationHeaderValue("Basic", EncodeBasicAuthenticationValue(userId, password));
            return await postJsonAsync<CscAuthenticationResponse>("/adss/service/ras/csc/v1/auth/login", request, authenticationHeader, cancellationToken);
        }

        /// <summary>
        /// The path is built from the configured client id and the user id; the request has no body
        /// and no Authorization header.
        /// </summary>
        public async Task<GetUserResponse> GetUserAsync(string userId, CancellationToken cancellationToken = default)
        {
             return await getAsync<GetUserResponse>($"/adss/service/ras/v1/users/{adssConfig.ClientId}/{userId}", cancellationToken);
        }

        /// <summary>
        /// The user id also serves as the user name, and the phone is passed through
        /// NormalizePhone; the response is parsed as object and dropped.
        /// </summary>
        public async Task RegisterUserAsync(string userId, string password, string email, string phoneNumber, CancellationToken cancellationToken = default)
        {
            var request = new RegisterUserRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
                UserName = userId,
                UserPassword = password,
                UserEmail = email,
                UserMobile = phoneNumber.NormalizePhone(),
            };
            await postJsonAsync<object>("/adss/service/ras/v1/users", request, cancellationToken);
        }

        /// <summary>
        /// First step of password recovery: it returns the server's SentToResponse list, and
        /// RecoverUserPasswordConfirmationAsync completes the flow with the new password and the
        /// codes.
        /// </summary>
        public async Task<List<SentToResponse>> RecoverUserPasswordAsync(string userId, CancellationToken cancellationToken = default)
        {
            var request = new UserAndClientIdRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
            };
            return await postJsonAsync<List<SentToResponse>>("/adss/service/ras/v1/users/password/recover", request, cancellationToken);
        }

        /// <summary>
        /// Null codes are left out of the JSON, so callers pass whichever codes they received.
        /// </summary>
        public async Task RecoverUserPasswordConfirmationAsync(string userId, string newPassword, string smsOtp = null, string emailOtp = null, CancellationToken cancellationToken = default)
        {
            var request = new RecoverPasswordConfirmationRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
                UserPassword = newPassword,
                SmsOtp = smsOtp,
                EmailOtp = emailOtp,
            };
            await postJsonAsync<object>("/adss/service/ras/v1/users/password/recoverconfirm", request, cancellationToken);
        }

        /// <summary>
        /// Starts a mobile change with the number reduced to '+' and digits;
        /// ChangeUserPhoneNumberConfirmationAsync follows with the codes.
        /// </summary>
        public async Task<List<SentToResponse>> ChangeUserPhoneNumberAsync(string userId, string newPhoneNumber, CancellationToken cancellationToken = default)
        {
            var request = new ChangePhoneNumberRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
                UserMobile = FormatPhoneInputForAdss(newPhoneNumber),
            };
            return await postJsonAsync<List<SentToResponse>>("/adss/service/ras/v1/users/mobile/change", request, cancellationToken);
        }

        public async Task ChangeUserPhoneNumberConfirmationAsync(string userId, string smsOtp = null, string emailOtp = null, CancellationToken cancellationToken = default)
        {
            var request = new OtpConfirmationRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
                SmsOtp = smsOtp,
                EmailOtp = emailOtp,
            };
            await postJsonAsync<object>("/adss/service/ras/v1/users/mobile/changeconfirm", request, cancellationToken);
        }

        /// <summary>
        /// Creates a key under keyAlias, authorised by the user's password; GetCsrAsync and
        /// ImportCertificateAsync refer to the same key by that alias.
        /// </summary>
        public async Task GenerateKeyPairAsync(string userId, string keyAlias, string userPassword, CancellationToken cancellationToken = default)
        {
           var request = new KeyPairRequest
           {
               ClientId = adssConfig.ClientId,
               UserId = userId,
               UserPassword = userPassword,
               KeyAlias = keyAlias,
           };
           await postJsonAsync<object>("/adss/service/ras/v1/keypairs", request, cancellationToken);
        }

        /// <summary>
        /// The only bearer call: each call fetches a client token from RasClientAuthenticator and
        /// sends it with a body whose user id is named userID.
        /// </summary>
        public async Task<ListCredentialsResponse> ListCredentialsAsync(string userId, CancellationToken cancellationToken = default)
        {
            var clientToken = await clientAuthenticator.GetClientTokenAsync(cancellationToken);
            var authenticationHeader = new AuthenticationHeaderValue("Bearer", clientToken.Token);
            var request = new CscUserIdRequest
            {
                UserId = userId,
            };
            return await postJsonAsync<ListCredentialsResponse>("/adss/service/ras/csc/v1/credentials/list", request, authenticationHeader, cancellationToken);
        }

        /// <summary>
        /// Posts the same KeyPairRequest as GenerateKeyPairAsync, but to the csr path.
        /// </summary>
        public async Task<GetCsrResponse> GetCsrAsync(string userId, string keyAlias, string userPassword, CancellationToken cancellationToken = default)
        {
            var request = new KeyPairRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
                UserPassword = userPassword,
                KeyAlias = keyAlias,
            };
            return await postJsonAsync<GetCsrResponse>("/adss/service/ras/v1/keypairs/csr", request, cancellationToken);
        }

        /// <summary>
        /// Certificate and P7B are sent as base64 strings; CertificateChain is never set here, so
        /// certificate_chain is omitted, and a null P7B is omitted as well.
        /// </summary>
        public async Task ImportCertificateAsync(string userId, string keyAlias, byte[] certificate, byte[] certificateP7B, CancellationToken cancellationToken = default)
        {
            var request = new ImportCertificateRequest
            {
                ClientId = adssConfig.ClientId,
                UserId = userId,
                KeyAlias = keyAlias,
                Certificate = certificate,
                CertificateP7B = certificateP7B,
            };
            await postJsonAsync<object>("/adss/service/ras/v1/keypairs/cert", request, cancellationToken);
        }
    }
}
