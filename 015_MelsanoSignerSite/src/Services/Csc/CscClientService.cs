/*
 * Calls a remote signing service over HTTP under /csc/v1 to log users in, exchange OAuth
 * authorization codes for tokens, list credentials, read credential details and send hashes to be
 * signed; it also issues and checks certificate-login challenges locally. Each remote call builds
 * a request model, picks an authentication header and goes through sendAndCheckResponseAsync,
 * which posts the request, checks the reply body for errors, then checks the status, then
 * deserializes the JSON. Credential and signing calls use a client token from
 * cscClientAuthenticator, not a user token. The OAuth state makes a round trip through
 * dataProtector: GetAuthorizationUrl protects it and GetState recovers it. Challenges from
 * GenerateChallengeHash are later checked by ValidateChallengeAsync through nonceStore.
 */
using IdentityModel;
using Melsano.Commons.TrustArbitrator;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Csc.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Csc
{
    public class CscClientService
    {
        private readonly ILogger<CscClientService> logger;
        private readonly ITrustArbitratorService trustArbitratorService;
        /// <summary>
        /// Shared by GenerateChallengeHash and ValidateChallengeAsync, which each build a fresh
        /// PKCertificateAuthentication, so any state that links a challenge to its later check has
        /// to live here; no instance is kept between the two calls.
        /// </summary>
        private readonly INonceStore nonceStore;
        private readonly CscClientAuthenticator cscClientAuthenticator;
        private readonly GeneralConfig generalConfig;
        /// <summary>
        /// One client serves every call, and sendAndCheckResponseAsync also changes its default
        /// headers, so those changes reach every request sent through it.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly ExceptionBuilder exception;
        private readonly IDataProtector dataProtector;

        public CscClientService(
            ILogger<CscClientService> logger,
            IOptions<GeneralConfig> generalConfig,
            IDataProtectionProvider dataProtectionProvider,
            ITrustArbitratorService trustArbitratorService,
            INonceStore nonceStore,
            CscClientAuthenticator cscClientAuthenticator,
            HttpClient httpClient,
            ExceptionBuilder exception)
        {
            this.logger = logger;
            this.trustArbitratorService = trustArbitratorService;
            this.nonceStore = nonceStore;
            this.cscClientAuthenticator = cscClientAuthenticator;
            this.generalConfig = generalConfig.Value;
            this.httpClient = httpClient;
            this.exception = exception;
            // The purpose string is the full class name, so state tokens made here can be
            // unprotected only by a protector with that same purpose and key ring.
            this.dataProtector = dataProtectionProvider.CreateProtector(typeof(CscClientService).FullName);
        }

        /// <summary>
        /// Turns any object into a URL-safe token: JSON, then UTF-8 bytes, then encryption and
        /// signing by dataProtector, then Base64Url, which has no '+', '/' or padding, so the
        /// result fits in a query string unchanged.
        /// </summary>
        private string protectObject<T>(T obj)
        {
            return Base64Url.Encode(dataProtector.Protect(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj))));
        }

        /// <summary>
        /// Reverses protectObject step by step; data that was altered or protected under another
        /// purpose or key ring makes Unprotect throw rather than yield an object.
        /// </summary>
        private T unprotectObject<T>(string protectedData)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(dataProtector.Unprotect(Base64Url.Decode(protectedData))));
        }

        /// <summary>
        /// Common path for every remote call: the path is joined to baseAddress, a ready
        /// httpContent takes precedence over jsonObj, and with neither the request has no body. The
        /// reply text goes to CscClientException.CheckContent before the status is tested, and only
        /// after both checks pass is it deserialized into T.
        /// </summary>
        private async Task<T> sendAndCheckResponseAsync<T>(HttpMethod httpMethod, Uri baseAddress, string path, object jsonObj = null, HttpContent? httpContent = null, AuthenticationHeaderValue? authenticationHeader = null, CancellationToken cancellationToken = default)
        {
            Uri url = baseAddress.CombinePath(path);

            // Kept as a string so the same text can be logged; it stays null when httpContent is
            // used, so form posts log no body text.
            string jsonContent = jsonObj != null ? JsonConvert.SerializeObject(jsonObj) : null;
            HttpRequestMessage httpRequest = new HttpRequestMessage(httpMethod, url)
            {
                Headers =
                {
                    Authorization = authenticationHeader
                },
                Content = httpContent ?? (jsonContent != null ? new StringContent(jsonContent, Encoding.UTF8, "application/json"): null)
            };
            // Set on the client's default headers, not on httpRequest, so it is reapplied on each
            // call and also applies to any other request made through this HttpClient.
            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue()
            {
                NoCache = true
            };
            // Logando apenas quando o modo estiver habilitado, pois senão, os dados sensíveis
            // de autenticação serão enviados pro log.
            if (generalConfig.EnableSensitiveDataLogging)
            {
                logger.LogDebug("{Method} Request being sent to '{RequestUri}'\n{Content}", httpRequest.Method, httpRequest.RequestUri, jsonContent);
            }
            var response = await httpClient.SendAsync(httpRequest, cancellationToken);
            // Read in full before any check, because both the error check and the deserialization
            // below work on this text.
            var stringContent = await response.Content.ReadAsStringAsync(cancellationToken);
            // Logando apenas quando o modo estiver habilitado, pois senão, os dados sensíveis
            // de autenticação serão enviados pro log.
            if (generalConfig.EnableSensitiveDataLogging)
            {
                logger.LogDebug("{Method} Response received from '{RequestUri}'\n{stringContent}", httpRequest.Method, httpRequest.RequestUri, stringContent);
            }
            CscClientException.CheckContent(stringContent, logger, generalConfig.EnableSensitiveDataLogging);
            // Only throw HttpRequestException if some error was gotten and could not be converted to known platform errors
            response.EnsureSuccessStatusCode();

            // Uses Json.NET default settings; an empty body gives null rather than an exception.
            return JsonConvert.DeserializeObject<T>(stringContent);
        }

        /// <summary>
        /// Sends the pairs as an application/x-www-form-urlencoded body with no Authorization
        /// header.
        /// </summary>
        private async Task<T> postFormUrlAsync<T>(Uri baseAddress, string path, IEnumerable<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken = default)
        {
            return await sendAndCheckResponseAsync<T>(HttpMethod.Post, baseAddress, path, httpContent: new FormUrlEncodedContent(nameValueCollection), cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Sends jsonObj as a UTF-8 application/json body with an optional Authorization header.
        /// </summary>
        private async Task<T> postJsonAsync<T>(Uri baseAddress, string path, object jsonObj, AuthenticationHeaderValue? authenticationHeader = null, CancellationToken cancellationToken = default)
        {
            return await sendAndCheckResponseAsync<T>(HttpMethod.Post, baseAddress, path, jsonObj, authenticationHeader: authenticationHeader, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Builds the Basic credential text by joining userName and password with a colon, encoding
        /// it as UTF-8, then as standard Base64; for example "user" and "pw" give "user:pw" and
        /// then "dXNlcjpwdw==".
        /// </summary>
        public static string EncodeBasicAuthenticationValue(string userName, string password)
        {
            // Null, empty and whitespace-only names are all rejected, each reported as
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }
            // A null password is sent as empty, so "user" with null gives "user:".
            if (password == null)
            {
                password = "";
            }

            var encoding = Encoding.UTF8;
            var authHeaderValue = $"{userName}:{password}";
            return Convert.ToBase64String(encoding.GetBytes(authHeaderValue));
        }

        /// <summary>
        /// Starts a certificate login: Start supplies the challenge bytes, and the method returns
        /// them with their hash under the class's digest algorithm and that algorithm's name and
        /// OID, so the caller can have the hash signed with a certificate key. The same challenge
        /// bytes must later be passed to ValidateChallengeAsync.
        /// </summary>
        public AuthenticationChallengeModel GenerateChallengeHash()
        {
            var certAuth = new PKCertificateAuthentication(nonceStore);
            var challenge = certAuth.Start();
            var hash = PKCertificateAuthentication.DigestAlgorithm.ComputeHash(challenge);

            return new AuthenticationChallengeModel
            {
                Challenge = challenge,
                ChallengeHash = hash,
                DigestAlgorithm = PKCertificateAuthentication.DigestAlgorithm.Name,
                DigestAlgorithmOid = PKCertificateAuthentication.DigestAlgorithm.Oid
            };
        }

        /// <summary>
        /// Checks a signed challenge against the trust settings from trustArbitratorService; the
        /// out value of Complete is discarded, so the caller reads the outcome from the returned
        /// ValidationResults.
        /// </summary>
        public async Task<ValidationResults> ValidateChallengeAsync(byte[] challenge, byte[] certificate, byte[] signature)
        {
            var certAuth = new PKCertificateAuthentication(nonceStore);
            var ta = await trustArbitratorService.GetTrustArbitratorAsync();
            var options = new CertificateValidationOptions(ta);
            ValidationResults results = certAuth.Complete(challenge, certificate, signature, options, out _);

            return results;
        }

        /// <summary>
        /// Builds the OAuth authorize link on config.Endpoint for the credential scope; the
        /// caller's state is wrapped in AuthState and protected, so it travels as an opaque token
        /// that cannot be altered unnoticed. For a state "abc", the JSON protected is {"cs":"abc"}.
        /// </summary>
        public Uri GetAuthorizationUrl(CscServiceConfig config, string unprotectedState)
        {
            Uri baseAddress = config.Endpoint.CombinePath("/csc/v1/oauth2/authorize");
            UriBuilder uriBuilder = new UriBuilder(baseAddress);
            var nameValueCollection = new Dictionary<string, string>
            {
                { "response_type", "code" },
                { "scope", "credential" },
                { "state", protectObject(new AuthState(unprotectedState)) },
                { "client_id", config.ClientId }
            };

            uriBuilder.Query = QueryString.Create(nameValueCollection).ToUriComponent();

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Expects the state token that GetAuthorizationUrl produced, as sent back by the service;
        /// unprotectObject throws on anything else.
        /// </summary>
        public AuthState GetState(string protectedState)
        {
            return unprotectObject<AuthState>(protectedState);
        }

        /// <summary>
        /// The client id and secret travel in the JSON body, while the user's id and password go in
        /// a Basic Authorization header; a blank userId throws before any request is sent.
        /// </summary>
        public async Task<AuthenticationResponse> UserAuthenticationAsync(CscServiceConfig config, string userId, string password, CancellationToken cancellationToken = default)
        {
            AuthenticationRequest authenticationRequest = new AuthenticationRequest
            {
                ClientId = config.ClientId,
                ClientSecret = config.ClientSecret
            };
            AuthenticationHeaderValue authenticationHeader = new AuthenticationHeaderValue("Basic", EncodeBasicAuthenticationValue(userId, password));
            var authenticationResponse = await postJsonAsync<AuthenticationResponse>(config.Endpoint, "/csc/v1/auth/login", authenticationRequest, authenticationHeader, cancellationToken);

            return authenticationResponse;
        }

        /// <summary>
        /// Exchanges the code from the OAuth redirect for tokens; the client id and secret go in
        /// the form fields, not in a header.
        /// </summary>
        public async Task<AuthenticationResponse> CredentialTokenAuthenticationAsync(CscServiceConfig config, string code, CancellationToken cancellationToken = default)
        {
            var nameValueCollection = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("client_id", config.ClientId),
                new KeyValuePair<string, string>("client_secret", config.ClientSecret),
                new KeyValuePair<string, string>("code", code)
            };
            var authenticationResponse = await postFormUrlAsync<AuthenticationResponse>(config.Endpoint, "/csc/v1/oauth2/token", nameValueCollection, cancellationToken);

            return authenticationResponse;
        }

        /// <summary>
        /// The call is authenticated as the client through a bearer token from
        /// cscClientAuthenticator, and the user appears only as userId in the body.
        /// </summary>
        public async Task<ListCredentialsResponse> ListCredentialsAsync(CscServiceConfig config, string userId, CancellationToken cancellationToken = default)
        {
            var clientToken = await cscClientAuthenticator.GetClientTokenAsync(config, cancellationToken);
            AuthenticationHeaderValue authenticationHeader = new AuthenticationHeaderValue("Bearer", clientToken.Token);
            var listCredentialsRequest = new UserIdRequest
            {
                UserId = userId
            };
            var listCredentialsResponse = await postJsonAsync<ListCredentialsResponse>(config.Endpoint, "/csc/v1/credentials/list", listCredentialsRequest, authenticationHeader, cancellationToken);

            return listCredentialsResponse;
        }

        public async Task<CredentialInfoResponse> GetCredentialInfoAsync(CscServiceConfig config, string credentialId, CancellationToken cancellationToken = default)
        {
            var clientToken = await cscClientAuthenticator.GetClientTokenAsync(config, cancellationToken);
            AuthenticationHeaderValue authenticationHeader = new AuthenticationHeaderValue("Bearer", clientToken.Token);
            // certInfo is set to true so the reply's certificate part is requested.
            var credentialInfoRequest = new CredentialInfoRequest
            {
                CredentialId = credentialId,
                CertificateInfo = true
            };
            var credentialInfoResponse = await postJsonAsync<CredentialInfoResponse>(config.Endpoint, "/csc/v1/credentials/info", credentialInfoRequest, authenticationHeader, cancellationToken);

            return credentialInfoResponse;
        }

        /// <summary>
        /// numSignatures comes from the list size, so it matches the hashes sent, and a null
        /// hashAlg or signAlg leaves that OID null. signatureActivationData is passed through
        /// unchanged under the SAD key, and Json.NET writes each byte[] hash as a Base64 string.
        /// </summary>
        public async Task<SignHashesResponse> SignHashesAsync(CscServiceConfig config, string credentialId, List<byte[]> toSignHashes, string signatureActivationData, DigestAlgorithm? hashAlg = null, SignatureAlgorithm? signAlg = null, CancellationToken cancellationToken = default)
        {
            var clientToken = await cscClientAuthenticator.GetClientTokenAsync(config, cancellationToken);
            AuthenticationHeaderValue authenticationHeader = new AuthenticationHeaderValue("Bearer", clientToken.Token);
            var signHashesRequest = new SignHashesRequest
            {
                CredentialId = credentialId,
                NumberOfSignatures = toSignHashes.Count,
                Hashes = toSignHashes,
                HashAlgorithm = hashAlg?.Oid,
                SignAlgorithm = signAlg?.Oid,
                SignatureActivationData = signatureActivationData
            };
            var signHashesResponse = await postJsonAsync<SignHashesResponse>(config.Endpoint, "/csc/v1/signatures/signHash", signHashesRequest, authenticationHeader, cancellationToken);

            return signHashesResponse;
        }
    }

    /// <summary>
    /// Wraps the caller's state before protection; the short JSON name "cs" keeps the protected
    /// token small.
    /// </summary>
    public class AuthState
    {
        [JsonProperty("cs")]
        public string CustomState { get; set; }

        public AuthState(string customState)
        {
            CustomState = customState;
        }
    }
}
