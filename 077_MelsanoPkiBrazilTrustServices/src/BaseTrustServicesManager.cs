/*
 * Implements the shared client logic for a set of configured remote trust services reached over
 * HTTP. It discovers which services hold certificates for a taxpayer number, runs OAuth password
 * or authorization-code-with-PKCE logins that produce sessions, lists certificates and signs
 * hashes. Derived classes supply the options, HttpClient instances, logging and byte protection.
 * Every direct HTTP call goes through sendAsync, which builds the URL with getBaseUri, writes
 * redacted trace dumps and maps failures through parseErrorResponse. The protocol variant,
 * normalized by getCanonVariant, switches routes, scopes and payload shapes, and GovBR takes its
 * own paths for discovery, certificates and signing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel;
using IdentityModel.Client;
using Melsano.Pki.BrazilTrustServices.Models;
using Newtonsoft.Json;

namespace Melsano.Pki.BrazilTrustServices {

	/// <summary>
	/// Common operations of a trust services manager.
	/// </summary>
	internal abstract class BaseTrustServicesManager : ITrustServicesManager {

		/// <summary>
		/// Purpose strings passed to the abstract Protect/Unprotect as secondary entropy. Saved
		/// sessions and auth state use different purposes, and both include this type's full name.
		/// </summary>
		private static readonly string SessionProtectionPurpose = typeof(BaseTrustServicesManager).FullName + ":Session";

		private static readonly string AuthStateProtectionPurpose = typeof(BaseTrustServicesManager).FullName + ":AuthState";

		/// <summary>
		/// Static, so every manager instance in the process shares it. Keys are
		/// "{service}:{username}" from tryFormatSessionId. Entries are only added or replaced,
		/// never removed, and expiry is checked only when an entry is read.
		/// </summary>
		private static readonly ConcurrentDictionary<string, CertificatesCache> cachedCertificates = new ConcurrentDictionary<string, CertificatesCache>();

		/// <summary>
		/// The options to configure the manager.
		/// </summary>
		protected TrustServicesOptions Options {
			get {
				// Loaded on first access through loadOptions, which also logs the options. There
				// is no lock, so two threads arriving first can each call GetOptions; the last
				// assignment wins.
				return _options ?? (_options = loadOptions());
			}
		}
		private TrustServicesOptions _options;

		/// <summary>
		/// A dictionary of trust service configs, indexed by service.
		/// </summary>
		protected IReadOnlyDictionary<TrustServiceName, TrustServiceConfig> ServiceConfigs {
			get {
				// Built once from Options and then reused. ToDictionary throws if two configs
				// share the same Service key, so duplicate entries surface on the first lookup
				// rather than when the options are loaded.
				return _serviceConfigs ?? (_serviceConfigs = new ReadOnlyDictionary<TrustServiceName, TrustServiceConfig>(Options.Services.ToDictionary(s => s.Service)));
			}
		}
		private IReadOnlyDictionary<TrustServiceName, TrustServiceConfig> _serviceConfigs;

		/// <summary>
		/// Internal, so only types in this assembly can derive from the manager.
		/// </summary>
		internal BaseTrustServicesManager() {
			// noop
		}

		/// <summary>
		/// When implemented in a derived class, gets the options to configure the manager.
		/// </summary>
		protected abstract TrustServicesOptions GetOptions();

		/// <summary>
		/// When implemented in a derived class, gets an instance of an HttpClient to be used for a given TrustServiceName.
		/// </summary>
		protected abstract HttpClient GetHttpClient(string name);

		/// <summary>
		/// When implemented in a derived class, logs a message.
		/// </summary>
		protected abstract void Log(LogLevels level, string message, Exception exception, Guid? correlationId);

		/// <summary>
		/// When implemented in a derived class, protects private sensitive data using some given purpose as secondary entropy.
		/// </summary>
		protected abstract byte[] Protect(byte[] plaintext, string purpose);

		/// <summary>
		/// When implemented in a derived class, gets private sensitive data that has been protected using some given purpose as secondary entropy.
		/// </summary>
		protected abstract byte[] Unprotect(byte[] protectedData, string purpose);

		/// <summary>
		/// Protects private sensitive data using some given purpose as secondary entropy.
		/// </summary>
		protected string Protect(string plainText, string purpose) {
			// UTF-8 encodes the text, protects the bytes through the abstract overload, then
			// Base64Url-encodes them so the result can travel in URLs and query strings.
			return Base64Url.Encode(Protect(Encoding.UTF8.GetBytes(plainText), purpose));
		}

		/// <summary>
		/// Gets private sensitive data that has been protected using some given purpose as secondary entropy.
		/// </summary>
		protected string Unprotect(string protectedData, string purpose) {
			// Reverses the string Protect in the opposite order: Base64Url decode, abstract
			// Unprotect, then UTF-8 decode. Malformed Base64Url input fails before the derived
			// class is called.
			return Encoding.UTF8.GetString(Unprotect(Base64Url.Decode(protectedData), purpose));
		}

		/// <summary>
		/// Gets information about a given trust service.
		/// </summary>
		public TrustServiceInfo GetServiceInfo(TrustServiceName service) {
			// getServiceConfig throws InvalidOperationException for an unconfigured service, so
			// every path that resolves a service through here fails fast on an unknown name.
			var config = getServiceConfig(service);
			var standard = StandardTrustServices.TryGet(service);
			return new TrustServiceInfo(config, standard);
		}

		/// <summary>
		/// Discovers the configured trust services for a given brazilian taxpayer number (CPF).
		/// </summary>
		public async Task<List<TrustServiceInfo>> DiscoverByCpfAsync(string cpf, bool throwExceptions = false) {
			// Queries every configured service at once. When throwExceptions is false, each call
			// is wrapped in tryDiscoverAsync, so a failing service becomes null and is dropped.
			// When it is true, the first failure faults WhenAll and is logged and rethrown.
			// Example: services A, B and C, where A answers "S", B answers "N" and C times out.
			// The lenient path yields [A, null, null] and returns info only for A.
			LogInformation($"Discovering certificates for CPF '{cpf}' (throwExceptions: {throwExceptions}, services: {getServiceNames()})");
			var tasks = throwExceptions ?
				Options.Services.Select(s => discoverAsync(s.Service, "CPF", cpf)) :
				Options.Services.Select(s => tryDiscoverAsync(s.Service, "CPF", cpf));
			TrustServiceName[] results;
			try {
				// The Select above is lazy. WhenAll enumerates it here, so this is when the
				// requests actually start, all in parallel.
				results = await Task.WhenAll(tasks);
			} catch(Exception ex) {
				LogError(ex, "Error discovering certificates for CPF '" + cpf + "'");
				throw;
			}
			LogInformation("Discovery for CPF '" + cpf + "' results: " + string.Join(", ", results.Select(r => r?.Name ?? "(null)")));
			// A null entry means the service had no certificates or failed in lenient mode. The
			// list keeps the order of Options.Services.
			return results.Where(s => s != null).Select(s => GetServiceInfo(s)).ToList();
		}

		/// <summary>
		/// Discovers the configured trust services for a given brazilian company taxpayer number (CNPJ).
		/// </summary>
		public async Task<List<TrustServiceInfo>> DiscoverByCnpjAsync(string cnpj, bool throwExceptions = false) {
			// Same flow as the CPF variant, with "CNPJ" sent as the property name.
			LogInformation($"Discovering certificates for CNPJ '{cnpj}' (throwExceptions: {throwExceptions}, services: {getServiceNames()})");
			var tasks = throwExceptions ?
				Options.Services.Select(s => discoverAsync(s.Service, "CNPJ", cnpj)) :
				Options.Services.Select(s => tryDiscoverAsync(s.Service, "CNPJ", cnpj));
			TrustServiceName[] results;
			try {
				results = await Task.WhenAll(tasks);
			} catch(Exception ex) {
				LogError(ex, "Error discovering certificates for CNPJ '" + cnpj + "'");
				throw;
			}
			LogInformation("Discovery for CNPJ '" + cnpj + "' results: " + string.Join(", ", results.Select(r => r?.Name ?? "(null)")));
			return results.Where(s => s != null).Select(s => GetServiceInfo(s)).ToList();
		}

		/// <summary>
		/// Discovers the configured trust services for a given document of a given type.
		/// </summary>
		public async Task<List<TrustServiceInfo>> DiscoverByDocumentAsync(DocumentType documentType, string documentValue, bool throwExceptions = false) {
			// The enum member's name is sent verbatim as the property name in the discovery
			// request.
			var propName = documentType.ToString();
			LogInformation($"Discovering certificates for {propName} '{documentValue}' (throwExceptions: {throwExceptions}, services: {getServiceNames()})");
			var tasks = throwExceptions ?
				Options.Services.Select(s => discoverAsync(s.Service, propName, documentValue)) :
				Options.Services.Select(s => tryDiscoverAsync(s.Service, propName, documentValue));
			TrustServiceName[] results;
			try {
				results = await Task.WhenAll(tasks);
			} catch(Exception ex) {
				LogError(ex, "Error discovering certificates for " + propName + " '" + documentValue + "'");
				throw;
			}
			LogInformation("Discovery for " + propName + " '" + documentValue + "' results: " + string.Join(", ", results.Select(r => r?.Name ?? "(null)")));
			return results.Where(s => s != null).Select(s => GetServiceInfo(s)).ToList();
		}

		/// <summary>
		/// Checks if a given trust services has certificates registered for a given brazilian taxpayer number (CPF).
		/// </summary>
		public async Task<bool> CheckByCpfAsync(TrustServiceName service, string cpf) {
			// Uses the throwing discoverAsync, so network and HTTP errors propagate instead of
			// reading as false. False only means the service answered without "S". A GovBR service
			// returns true without any request.
			var discovered = await discoverAsync(service, "CPF", cpf);
			return discovered != null;
		}

		/// <summary>
		/// Checks if a given trust services has certificates registered for a given brazilian company taxpayer number (CNPJ).
		/// </summary>
		public async Task<bool> CheckByCnpjAsync(TrustServiceName service, string cnpj) {
			var discovered = await discoverAsync(service, "CNPJ", cnpj);
			return discovered != null;
		}

		/// <summary>
		/// Logs any failure, including timeouts and HTTP errors, and turns it into null, which
		/// callers treat the same as "no certificates".
		/// </summary>
		private async Task<TrustServiceName> tryDiscoverAsync(TrustServiceName service, string propName, string propValue) {
			try {
				return await discoverAsync(service, propName, propValue);
			} catch(Exception ex) {
				LogError(ex, $"Error calling trust service '{service}' to discover certificates for {propName} {propValue} (ignoring service)");
				return null;
			}
		}

		private async Task<TrustServiceName> discoverAsync(TrustServiceName service, string propName, string propValue) {
			if(isGovBRVariant(GetServiceInfo(service))) {
				// 'gov.br' discovery is not needed and unsupported
				return service;
			}
			// A fresh correlation id ties together the two log lines here and the request/response
			// trace dumps that sendAsync writes for this call.
			var correlationId = Guid.NewGuid();
			LogInformation($"Querying service {service} for {propName}='{propValue}'", correlationId);
			var request = new UserDiscoveryRequest() { UserCpfCnpj = propName, ValCpfCnpj = propValue };
			// Client-authenticated call: sendClientRequestAsync writes ClientId and ClientSecret
			// into the request body. Options.DiscoveryTimeout bounds the call, and a timeout
			// surfaces as TrustServiceUnreachableException wrapping a TimeoutException.
			var httpResponse = await sendClientRequestAsync(service, HttpMethod.Post, "oauth/user-discovery", request, Options.DiscoveryTimeout, correlationId);
			var response = await httpResponse.Content.ReadAsAsync<UserDiscoveryResponse>();
			LogInformation($"Service response: '{response.Status}'", correlationId);
			// Only a status of "S", compared case-insensitively, counts as found; null or any
			// other value gives null. The ?? binds tighter than ?:, so the comparison collapses to
			// a bool before the service is chosen.
			return response.Status?.Equals("S", StringComparison.OrdinalIgnoreCase) ?? false ? service : null;
		}

		public async Task<TrustServiceSession> PasswordAuthorizeAsync(TrustServiceName service, string username, string otp, TrustServiceSessionTypes sessionType) {
			// Overload without a lifetime; passes null so no lifetime field is sent.
			return await PasswordAuthorizeAsync(service, username, otp, sessionType, null);
		}

		/// <summary>
		/// Sends an OAuth password grant whose password field carries the one-time code. getScope
		/// runs before any request, so an unsupported session type throws NotSupportedException
		/// without contacting the service.
		/// </summary>
		public async Task<TrustServiceSession> PasswordAuthorizeAsync(TrustServiceName service, string username, string otp, TrustServiceSessionTypes sessionType = TrustServiceSessionTypes.SignatureSession, TimeSpan? lifetime = null) {
			var request = new PasswordAuthorizeRequest() {
				GrantType = "password",
				Username = username,
				Password = otp,
				Scope = getScope(sessionType)
			};
			if(lifetime != null) {
				// The lifetime is sent in whole seconds. Convert.ToInt32 rounds half to even, so
				// 90.5 s gives 90 and 91.5 s gives 92. Values beyond int range throw
				// OverflowException.
				request.Lifetime = Convert.ToInt32(lifetime.Value.TotalSeconds);
			}
			// No timeout is passed, so the call waits as long as the HttpClient allows.
			var httpResponse = await sendClientRequestAsync(service, HttpMethod.Post, "oauth/pwd_authorize", request);
			var response = await httpResponse.Content.ReadAsAsync<PasswordAuthorizeResponse>();
			// Passes null where CompleteAuthAsync passes the custom state. The username is kept,
			// which later lets the certificate cache key on it.
			return new TrustServiceSession(this, service, sessionType, response.AccessToken, response.ExpiresIn, null, username);
		}

		public TrustServiceAuthParameters StartAuth(TrustServiceName service, string redirectUrl, TrustServiceSessionTypes sessionType, string username, string customState) {
			return StartAuth(service, redirectUrl, sessionType, username, customState, null);
		}

		/// <summary>
		/// Replace removes every "oauth/" occurrence, not only a leading one; the routes passed
		/// here contain it exactly once.
		/// </summary>
		private static string removeOauthPrefix(string route) {
			return route.Replace("oauth/", String.Empty);
		}

		/// <summary>
		/// Builds the authorization redirect for an authorization-code login with PKCE; nothing is
		/// sent to the service here. Everything CompleteAuthAsync needs, including the code
		/// verifier, travels inside the protected state value rather than in memory held by this
		/// class.
		/// </summary>
		public TrustServiceAuthParameters StartAuth(TrustServiceName service, string redirectUrl, TrustServiceSessionTypes sessionType = TrustServiceSessionTypes.SignatureSession, string username = null, string customState = null, TimeSpan? lifetime = null) {
			var serviceInfo = GetServiceInfo(service);
			// The verifier is a random Base64Url id. The challenge is Base64Url(SHA-256(ASCII
			// bytes of the verifier)), which matches the "S256" method sent below.
			var codeVerifier = CryptoRandom.CreateUniqueId(32, CryptoRandom.OutputFormat.Base64Url);
			var codeChallenge = Base64Url.Encode(DigestAlgorithm.SHA256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
			var authState = new AuthState() {
				Service = service,
				CodeVerifier = codeVerifier,
				RedirectUrl = redirectUrl,
				SessionType = sessionType,
				CustomState = customState,
				Username = username
			};
			var parameters = new Parameters();
			if(lifetime != null) {
				int lifetimeSeconds = Convert.ToInt32(lifetime.Value.TotalSeconds);
				// Sent as an extra query parameter on the authorize URL for every variant.
				parameters.Add("lifetime", $"{lifetimeSeconds}");
				if(getCanonVariant(serviceInfo) == "BirdID") {
					// BIRD-ID (only) needs the lifetime also in the token endpoint request
					authState.LifetimeSeconds = lifetimeSeconds;
				}
			}
			var authorizationPath = "oauth/authorize";
			var scope = getScope(sessionType);
			// Protected only after LifetimeSeconds may have been set above. Serializing earlier
			// would drop the lifetime that the token request needs.
			var authStateRaw = protectObject(authState, AuthStateProtectionPurpose);
			if(isGovBRVariant(serviceInfo)) {
				// These implementations tend to fail if the route has the segment "oauth/"
				authorizationPath = removeOauthPrefix(authorizationPath);

				// "gov.br" doesn't have a 4 letter word for single signatures
				scope = sessionType == TrustServiceSessionTypes.MultiSignature || sessionType == TrustServiceSessionTypes.SignatureSession ?
					"signature_session" :
					"sign";

				// "gov.br" doesn't forward the 'state' parameter in the redirect, so we'll attach it to the redirect url ourselves
				var separator = !string.IsNullOrEmpty(new Uri(redirectUrl).Query) ? "&" : "?";
				redirectUrl = redirectUrl + separator + "state=" + authStateRaw;
				// Cleared so that for this variant the state reaches the callback only through the
				// redirect URL. authState.RedirectUrl was captured earlier and still holds the URL
				// without the appended state.
				authStateRaw = string.Empty;
			}
			var redirect = new RequestUrl(new Uri(getBaseUri(serviceInfo), authorizationPath).AbsoluteUri).CreateAuthorizeUrl(
				clientId: serviceInfo.ClientId, 
				responseType: "code", 
				scope: scope,
				redirectUri: redirectUrl,
				state: authStateRaw,
				codeChallenge: codeChallenge,
				codeChallengeMethod: "S256",
				loginHint: username,
				extra: parameters
			);
			return new TrustServiceAuthParameters(GetServiceInfo(service), redirect);
		}

		public async Task<TrustServiceSession> CompleteAuthAsync(string code, string state) {
			// The state must be a token created by StartAuth under the same purpose. Decode,
			// unprotect and JSON errors propagate from here before any request is made.
			var authState = unprotectObject<AuthState>(state, AuthStateProtectionPurpose);
			var serviceInfo = GetServiceInfo(authState.Service);
			var tokenEndpointPath = "oauth/token";
			if(isGovBRVariant(serviceInfo)) {
				// These implementations tend to fail if the route has the segment "oauth/"
				tokenEndpointPath = removeOauthPrefix(tokenEndpointPath);
			}
			var parameters = new Parameters();
			// Only present when StartAuth stored it, which happens only for the BirdID variant.
			if(authState.LifetimeSeconds != null) {
				parameters.Add("lifetime", $"{authState.LifetimeSeconds.Value}");
			}
			// Client credentials go in the POST body. The verifier recovered from the state lets
			// the service match this request to the challenge sent at authorize time.
			var request = new AuthorizationCodeTokenRequest() {
				ClientCredentialStyle = ClientCredentialStyle.PostBody,
				ClientId = serviceInfo.ClientId,
				ClientSecret = serviceInfo.ClientSecret,
				Code = code,
				CodeVerifier = authState.CodeVerifier,
				RedirectUri = authState.RedirectUrl,
				RequestUri = new Uri(getBaseUri(serviceInfo), tokenEndpointPath),
				Parameters = parameters
			};
			// This request does not pass through sendAsync, so it gets no trace dump, no timeout
			// of its own and no TrustServiceUnreachableException wrapping.
			var response = await GetHttpClient(authState.Service.Name).RequestAuthorizationCodeTokenAsync(request);
			// Any error type fails the login. A non-success HTTP status is mapped by
			// parseErrorResponse like other calls; other errors become a TrustServiceException
			// carrying the raw response and the inner exception.
			if(response.ErrorType != ResponseErrorType.None) {
				throw response.HttpResponse != null && !response.HttpResponse.IsSuccessStatusCode ?
					parseErrorResponse(serviceInfo, response.HttpResponse, response.Raw) :
					new TrustServiceException($"A {response.ErrorType} error occurred when requesting an authorization code to trust service '{serviceInfo.Service}': {response.Raw}", serviceInfo.Service, response.Exception);
			}
			return new TrustServiceSession(this, authState.Service, authState.SessionType, response.AccessToken, response.ExpiresIn, authState.CustomState, authState.Username);
		}

		/// <summary>
		/// Serves a fresh cache hit when caching is enabled. Otherwise it fetches the certificates
		/// and caches the result, even an empty list, although an empty entry is never served back
		/// because the cache read requires at least one certificate.
		/// </summary>
		internal async Task<List<TrustServicePKCertificate>> GetCertificatesAsync(TrustServiceSession session) {
			CertificatesCache cachedCerts;
			if(tryGetCachedCertificates(session, out cachedCerts)) {
				LogInformation("Returning cached certificates for username: " + session.Username);
				return cachedCerts.Certificates;
			}
			var certs = new List<TrustServicePKCertificate>();
			// GovBR gives at most one certificate, from its public certificate route.
			if(isGovBRVariant(GetServiceInfo(session.Service))) {
				// "gov.br" doesn't have a certificate discovery endpoint
				var cert = await getGovBRCertificateAsync(session);
				if(cert != null) {
					certs.Add(cert);
				}
			} else {
				// Standard OAuth endpoint
				var response = await sendUserRequestAsync(session, HttpMethod.Get, "oauth/certificate-discovery");
				var result = await response.Content.ReadAsAsync<CertificateDiscoveryResponse>();
				// Parse the certificates
				var errors = new List<Exception>(); // some entries may have parse errors
				foreach(var certModel in result.Certificates) {
					try {
						// The inner catch adds the alias and content to decode errors. The outer
						// catch collects every exception, so one bad entry does not stop the
						// others from being parsed.
						try {
							var cert = new TrustServicePKCertificate(certModel);
							certs.Add(cert);
						} catch(Exception ex) {
							throw new TrustServiceException($"Error decoding certificate returned by trust service {session.Service} -- alias: \"{certModel.Alias}\", content: \"{certModel.Certificate}\"", session.Service, ex);
						}
					} catch(Exception ex) {
						errors.Add(ex);
					}
				}
				// Example: three entries with one corrupt gives two certificates and one warning.
				// If all fail, a single error is thrown as is and several are thrown as an
				// AggregateException. With zero entries, errors is empty and an empty list is
				// returned.
				if(errors.Count > 0) {
					if(certs.Count > 0) {
						// We were able to decode at least some cerificats, so dump the errors in the log
						foreach(var ignored in errors) {
							LogWarning(ignored, $"Ignored corrupt certificate since {certs.Count} properly-encoded certificates were found");
						}
					} else {
						// No certifcate could be decoded, throw
						throw errors.Count == 1 ? errors[0] : new AggregateException(errors);
					}
				}
			}
			updateCachedCertificates(session, certs);
			return certs;
		}

		internal async Task<List<TrustServicePKCertificateWithKey>> GetCertificatesWithKeyAsync(TrustServiceSession session) {
			var certs = await GetCertificatesAsync(session);
			// Pairs each certificate with a key bound to this session and the certificate's alias,
			// so signing with that key goes through this session.
			return certs.ConvertAll(c => new TrustServicePKCertificateWithKey(c, new TrustServiceKey(session, c.Alias, c.SubjectPublicKey)));
		}

		/// <summary>
		/// Proves the remote key matches the certificate. A fresh nonce is hashed with the
		/// PKCertificateAuthentication algorithm, signed through SignHashAsync and checked by
		/// Complete. The nonce store is created per call, so the nonce is issued and consumed
		/// within this method. The signature counts as an operation under ensureCanSign.
		/// </summary>
		internal async Task<ValidationResults> AuthenticateSubjectAsync(TrustServiceSession session, TrustServicePKCertificateWithKey certificateWithKey, CertificateValidationOptions validationOptions) {
			var pkAuth = new PKCertificateAuthentication(new MemoryNonceStore());
			var nonce = pkAuth.Start();
			var nonceSignature = await SignHashAsync(session, certificateWithKey.Alias, PKCertificateAuthentication.DigestAlgorithm.ComputeHash(nonce), PKCertificateAuthentication.DigestAlgorithm);
			PKCertificate certificate;
			return pkAuth.Complete(nonce, certificateWithKey.Certificate.EncodedValue, nonceSignature, validationOptions, out certificate);
		}

		/// <summary>
		/// Checks the session type first, then signs one hash. The operation counter goes up as
		/// soon as the service answers successfully, before the body is checked, so an unusable
		/// response still counts as an operation.
		/// </summary>
		internal async Task<byte[]> SignHashAsync(TrustServiceSession session, string certAlias, byte[] hash, DigestAlgorithm digestAlgorithm) {
			ensureCanSign(session);
			if(isGovBRVariant(GetServiceInfo(session.Service))) {
				var govBRSignature = await govBRSignHashAsync(session, hash, digestAlgorithm);
				session.SignatureOperations++;
				return govBRSignature;
			}
			// The random id lets the response entry be matched to this hash.
			var hashModel = createHashModel(session.Service, Guid.NewGuid().ToString(), "Digital signature", hash, digestAlgorithm);
			var request = new SignatureRequest() {
				CertificateAlias = certAlias,
				Hashes = new List<HashModel>() { hashModel }
			};
			var response = await sendUserRequestAsync(session, HttpMethod.Post, "oauth/signature", request, null, null, false);
			session.SignatureOperations++;

			var responseBody = await response.Content.ReadAsAsync<SignatureResponse>();
			// Entries are matched by id, not by position. A missing list or a missing id leads to
			// the exception below.
			var signature = responseBody.Signatures?.FirstOrDefault(s => s.Id == hashModel.Id);
			if(signature == null) {
				throw new TrustServiceException($"Trust service '{session.Service}' did not return a proper response to the signature request", session.Service);
			}

			return signature.RawSignature;
		}

		/// <summary>
		/// hashes is enumerated several times (Any, Count, First and the loops below), so it must
		/// yield the same items on every pass. A null argument throws ArgumentNullException before
		/// any request.
		/// </summary>
		internal async Task<List<byte[]>> SignHashBatchAsync(TrustServiceSession session, string certAlias, IEnumerable<DigestAlgorithmAndValue> hashes) {
			if(hashes == null) {
				throw new ArgumentNullException(nameof(hashes));
			}
			if(!hashes.Any()) {
				throw new ArgumentNullException("At least one hash must be given");
			}
			if(hashes.Count() == 1) {
				// Make a normal signature to foster 'forced single signature' session types (e.g. VIDaaS)
				var hv = hashes.First();
				var signature = await SignHashAsync(session, certAlias, hv.Value, hv.Algorithm);
				return new List<byte[]>{ signature };
			}

			// Runs only after the single-hash shortcut, so a SingleSignature session can still
			// pass exactly one hash to this method.
			ensureCanSign(session, isBatch: true);
			SignatureRequest request;
			var serviceInfo = GetServiceInfo(session.Service);
			if(isGovBRVariant(serviceInfo)) {
				// "gov.br" does not have a batch signature, do it by iterating over the hashes
				var signatures = new List<byte[]>();
				// Signs sequentially. The first failure aborts the whole batch and discards the
				// signatures already obtained.
				foreach(var hash in hashes) {
					signatures.Add(await govBRSignHashAsync(session, hash.Value, hash.Algorithm));
				}
				// Incremented once for the whole batch, as on the standard path.
				session.SignatureOperations++;
				return signatures;
			} else {
				// Standard batch signature
				var operationId = Guid.NewGuid().ToString();
				request = new SignatureRequest() {
					CertificateAlias = certAlias,
					Hashes = hashes.Select((h, i) => createHashModel(serviceInfo, $"{operationId}_{i}", $"Assinatura #{i + 1}", h.Value, h.Algorithm)).ToList()
				};
				var response = await sendUserRequestAsync(session, HttpMethod.Post, "oauth/signature", request, null, null, false);
				session.SignatureOperations++;
				var responseBody = await response.Content.ReadAsAsync<SignatureResponse>();
				// The projection walks the requested hashes to get the index i. Each signature
				// is then looked up by id "{operationId}_{i}", so the output follows the order of
				// the request, not the order of the response. If the service returns fewer entries
				// than hashes were sent, the missing id throws.
				var signatures = request.Hashes.Select((h, i) => {
					var value = responseBody.Signatures?.FirstOrDefault(c => c.Id == $"{operationId}_{i}")?.RawSignature;
					if(value == null) {
						throw new TrustServiceException($"Trust service '{session.Service}' did not return a proper response to the signature request", session.Service);
					}
					return value;
				}).ToList();
				return signatures;
			}
		}

		/// <summary>
		/// Serializes the session and protects it under the session purpose. LoadSession reverses
		/// this and binds the restored session to this manager.
		/// </summary>
		public string SaveSession(TrustServiceSession session) {
			var serializedSession = session.Serialize();
			return Protect(serializedSession, SessionProtectionPurpose);
		}

		public TrustServiceSession LoadSession(string savedSession) {
			var serializedSession = Unprotect(savedSession, SessionProtectionPurpose);
			return new TrustServiceSession(this, serializedSession);
		}

		/// <summary>
		/// Reads the caller's custom state from a StartAuth state token without completing the
		/// login or contacting the service.
		/// </summary>
		public string GetCustomState(string state) {
			var authState = unprotectObject<AuthState>(state, AuthStateProtectionPurpose);
			return authState.CustomState;
		}

		/// <summary>
		/// Calls GetOptions and logs the returned options
		/// </summary>
		private TrustServicesOptions loadOptions() {
			var options = GetOptions();
			// Options are dumped through tryDumpOptions, so the client secret is redacted unless
			// sensitive logging is enabled.
			LogInformation("TrustServicesOptions: " + tryDumpOptions(options));
			return options;
		}

		/// <summary>
		/// Gets the certificates cache from a trust service session.
		/// </summary>
		private bool tryGetCachedCertificates(TrustServiceSession session, out CertificatesCache cache) {
			cache = null;
			string sessionId;
			if(!certDiscoveryCacheEnabled || !tryFormatSessionId(session, out sessionId)) {
				return false;
			}
			CertificatesCache cachedCacheEntry;
			// An entry whose list is null or empty counts as a miss.
			if(cachedCertificates.TryGetValue(sessionId, out cachedCacheEntry) && cachedCacheEntry?.Certificates?.Any() == true) {
				// Example: with an expiration of 300 seconds, an entry stamped 10:00:00 is served
				// until just before 10:05:00. DateTimeOffset compares instants, so a local offset
				// change does not shift expiry.
				if(DateTimeOffset.Now < cachedCacheEntry.Timestamp.AddSeconds(Options.CertificateDiscoveryCacheExpirationSeconds)) {
					// Not expired yet
					cache = cachedCacheEntry;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Updates the cache with discovered certificates from a trust service session.
		/// </summary>
		private void updateCachedCertificates(TrustServiceSession session, List<TrustServicePKCertificate> certificates) {
			string sessionId;
			if(!certDiscoveryCacheEnabled || !tryFormatSessionId(session, out sessionId)) {
				return;
			}
			var cache = new CertificatesCache(certificates);
			// The update factory returns the same new entry, so the latest discovery always
			// replaces the old one and resets its timestamp.
			cachedCertificates.AddOrUpdate(sessionId, cache, (k, v) => cache);
		}

		/// <summary>
		///  Format a session id as "{service}:{username}". Returns false if any of the two is missing.
		/// </summary>
		private bool tryFormatSessionId(TrustServiceSession session, out string id) {
			id = null;
			// Sessions without a username are never cached. The key ignores the access token, so
			// two sessions of the same user at the same service share one entry.
			if(string.IsNullOrEmpty(session?.Username) || string.IsNullOrEmpty(session?.Service?.Name)) {
				return false;
			}
			id = session.Service.Name + ":" + session.Username;
			return true;
		}

		private bool certDiscoveryCacheEnabled {
			get {
				// Zero or negative disables both reading and writing the cache.
				return Options.CertificateDiscoveryCacheExpirationSeconds > 0;
			}
		}

		private HashModel createHashModel(TrustServiceName service, string id, string alias, byte[] hash, DigestAlgorithm digestAlgorithm) {
			var serviceInfo = GetServiceInfo(service);
			return createHashModel(serviceInfo, id, alias, hash, digestAlgorithm);
		}

		private HashModel createHashModel(TrustServiceInfo serviceInfo, string id, string alias, byte[] hash, DigestAlgorithm digestAlgorithm) {
			HashModel model;
			// A VIDaaS variant, compared case-insensitively, asks for raw digested data with
			// PKCS#1 v1.5 padding; every other variant sends "RAW".
			if(serviceInfo.ProtocolVariant?.Equals("VIDaaS", StringComparison.OrdinalIgnoreCase) == true) {
				model = new VidaasHashModel() {
					SignatureFormat = "RAW_DIGESTED_DATA",
					PaddingMethod = "PKCS1V1_5"
				};
			} else {
				model = new HashModel() {
					SignatureFormat = "RAW"
				};
			}
			model.Id = id;
			model.Alias = alias;
			model.Hash = hash;
			// The digest is identified by its OID, so the algorithm passed in must be the one that
			// produced the hash.
			model.HashAlgorithm = digestAlgorithm.Oid;
			return model;
		}

		/// <summary>
		/// Rules by session type: AuthenticationSession never signs, only SignatureSession allows
		/// an operation after the first, and SingleSignature rejects batches. Example: a
		/// MultiSignature session may sign one batch, and any later call throws.
		/// </summary>
		private void ensureCanSign(TrustServiceSession session, bool isBatch = false) {
			if(session.Type == TrustServiceSessionTypes.AuthenticationSession) {
				throw new InvalidOperationException($"Cannot perform signatures on an authentication session (hint: specify a different type of session when starting the session)");
			}
			if(session.SignatureOperations > 0 && session.Type != TrustServiceSessionTypes.SignatureSession) {
				throw new InvalidOperationException($"Cannot perform an additional signature operation on a {session.Type} session (hint: to perform multiple signature operations, specify session type {TrustServiceSessionTypes.SignatureSession} when starting the session)");
			}
			if(isBatch && session.Type == TrustServiceSessionTypes.SingleSignature) {
				throw new InvalidOperationException($"Cannot perform mulitple signatures on a {session.Type} session (hint: to sign in batch, specify session type {TrustServiceSessionTypes.MultiSignature} when starting the session)");
			}
		}

		private Task<HttpResponseMessage> sendClientRequestAsync<T>(TrustServiceName service, HttpMethod method, string relativeUrl, T request, TimeSpan? timeout = null, Guid? correlationId = null) where T : ClientAuthenticatedRequest {
			return sendClientRequestAsync<T>(GetServiceInfo(service), method, relativeUrl, request, timeout, correlationId);
		}

		private async Task<HttpResponseMessage> sendClientRequestAsync<T>(TrustServiceInfo serviceInfo, HttpMethod method, string relativeUrl, T request, TimeSpan? timeout = null, Guid? correlationId = null) where T : ClientAuthenticatedRequest {
			// Writes the credentials into the caller's request object itself before it is
			// serialized as JSON.
			request.ClientId = serviceInfo.ClientId;
			request.ClientSecret = serviceInfo.ClientSecret;
			var httpRequest = new HttpRequestMessage()
				.WithMethod(method)
				.WithJsonContent(request);
			return await sendAsync(serviceInfo, relativeUrl, httpRequest, timeout, correlationId);
		}

		private async Task<HttpResponseMessage> sendUserRequestAsync(TrustServiceSession session, HttpMethod method, string relativeUrl, TimeSpan? timeout = null, Guid? correlationId = null, bool useApiEndpoint = false) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(method)
				.AddAccessToken(session.AccessToken);
			return await sendAsync(session.Service, relativeUrl, httpRequest, timeout, correlationId, useApiEndpoint);
		}

		private async Task<HttpResponseMessage> sendUserRequestAsync<T>(TrustServiceSession session, HttpMethod method, string relativeUrl, T request, TimeSpan? timeout = null, Guid? correlationId = null, bool useApiEndpoint = false) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(method)
				.AddAccessToken(session.AccessToken)
				.WithJsonContent(request);
			return await sendAsync(session.Service, relativeUrl, httpRequest, timeout, correlationId, useApiEndpoint);
		}

		private Task<HttpResponseMessage> sendAsync(TrustServiceName service, string relativeUrl, HttpRequestMessage httpRequest, TimeSpan? timeout = null, Guid? correlationId = null, bool useApiEndpoint = false) {
			return sendAsync(GetServiceInfo(service), relativeUrl, httpRequest, timeout, correlationId, useApiEndpoint);
		}

		private async Task<HttpResponseMessage> sendAsync(TrustServiceInfo serviceInfo, string relativeUrl, HttpRequestMessage httpRequest, TimeSpan? timeout = null, Guid? correlationId = null, bool useApiEndpoint = false) {
			// Relative routes here never start with "/". A leading slash would make Uri resolution
			// drop the base path, including "v0/".
			httpRequest.RequestUri = new Uri(getBaseUri(serviceInfo, useApiEndpoint), relativeUrl);
			var httpClient = GetHttpClient(serviceInfo.Service.Name);
			// Null means no cancellation; otherwise the token cancels once the span has elapsed.
			var ct = timeout != null ? new CancellationTokenSource(timeout.Value).Token : CancellationToken.None;
			LogTrace("HTTP request:\n" + await tryDumpHttpRequestMessageAsync(httpRequest), correlationId);
			HttpResponseMessage httpResponse;
			try {
				try {
					// Timeouts and transport errors both end up as
					// TrustServiceUnreachableException, with the TimeoutException or original
					// error as its inner exception.
					httpResponse = await httpClient.SendAsync(httpRequest, ct);
				} catch(OperationCanceledException) {
					throw new TimeoutException($"Operation timed out after {timeout}");
				}
			} catch(Exception ex) {
				throw new TrustServiceUnreachableException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri, ex);
			}
			LogTrace("HTTP response:\n" + await tryDumpHttpResponseMessageAsync(httpResponse), correlationId);
			// A non-success status reads the body as text and throws the mapped exception. A
			// success is returned for the caller to parse.
			if(!httpResponse.IsSuccessStatusCode) {
				var httpResponseContent = await httpResponse.Content.ReadAsStringAsync();
				throw parseErrorResponse(serviceInfo, httpResponse, httpResponseContent);
			}
			return httpResponse;
		}

		private async Task<TrustServicePKCertificate> getGovBRCertificateAsync(TrustServiceSession session) {
			// Uses ApiEndpoint when it is configured and falls back to Endpoint otherwise.
			var httpResponse = await sendUserRequestAsync(session, HttpMethod.Get, "certificadoPublico", null, null, true);
			var body = await httpResponse.Content.ReadAsStringAsync();
			if(string.IsNullOrEmpty(body)) {
				return null;
			}
			// The text body is handed to the certificate as UTF-8 bytes. An empty body means "no
			// certificate" rather than an error.
			return new TrustServicePKCertificate(Encoding.UTF8.GetBytes(body));
		}

		private async Task<byte[]> govBRSignHashAsync(TrustServiceSession session, byte[] hash, DigestAlgorithm digestAlgorithm) {
			if(digestAlgorithm != DigestAlgorithm.SHA256) {
				// "gov.br" only accepts SHA-256 hashes
				throw new NotSupportedException($"Digest algorithm {digestAlgorithm.Name} is not supported by {session.Service.Name}");
			}
			var model = new GovBRHashModel() {
				ToSignHash = hash
			};
			// The response body is the signature in Base64 text. Malformed text makes
			// Convert.FromBase64String throw FormatException.
			var httpResponse = await sendUserRequestAsync(session, HttpMethod.Post, "assinarRaw", model, null, null, true);
			var body = await httpResponse.Content.ReadAsStringAsync();
			return Convert.FromBase64String(body);
		}

		private static bool isGovBRVariant(TrustServiceInfo serviceInfo) {
			return getCanonVariant(serviceInfo) == "GovBR";
		}

		/// <summary>
		/// Normalizes ProtocolVariant to one fixed spelling, ignoring case, so "birdid" becomes
		/// "BirdID". Null or empty values return unchanged, and unknown values give null, which
		/// matches no variant check.
		/// </summary>
		private static string getCanonVariant(TrustServiceInfo serviceInfo) {
			if(string.IsNullOrEmpty(serviceInfo.ProtocolVariant)) {
				return serviceInfo.ProtocolVariant;
			}
			return new List<string> {
				"BirdID",
				"GovBR",
				"SafeID",
				"VIDaaS"
			}.FirstOrDefault(v => serviceInfo.ProtocolVariant.Equals(v, StringComparison.OrdinalIgnoreCase));
		}

		private static Uri getBaseUri(TrustServiceInfo serviceInfo, bool useApiEndpoint = false) {
			var endpoint = serviceInfo.Endpoint;
			if(useApiEndpoint && !string.IsNullOrEmpty(serviceInfo.ApiEndpoint)) {
				endpoint = serviceInfo.ApiEndpoint;
			}
			if(string.IsNullOrEmpty(endpoint)) {
				throw new InvalidOperationException($"The endpoint must be specified for the service '{serviceInfo.Service}'");
			}
			var baseUri = new Uri(endpoint.EndsWith("/") ? endpoint : endpoint + "/");
			if(isGovBRVariant(serviceInfo)) {
				// 'gov.br' has no version in the url
				return baseUri;
			}
			if(!baseUri.Segments.Last().Equals("v0/", StringComparison.OrdinalIgnoreCase)) {
				return new Uri(baseUri, "v0/");
			}
			return baseUri;
		}

		/// <summary>
		/// Returns rather than throws, so each caller throws the result. It picks a specific
		/// exception from the variant, status and body, then falls back to a catch-all for 403. Any
		/// error while parsing is logged and ends in the generic HTTP error, which carries the
		/// status and body.
		/// </summary>
		private Exception parseErrorResponse(TrustServiceInfo serviceInfo, HttpResponseMessage httpResponse, string httpResponseContent) {
			var httpRequest = httpResponse.RequestMessage;
			try {
				if(serviceInfo.ProtocolVariant?.Equals("BirdID", StringComparison.OrdinalIgnoreCase) == true) {
					// BIRD-ID provides machine-parsable error codes
					if(httpResponse.StatusCode == HttpStatusCode.BadRequest) {
						var error = JsonConvert.DeserializeObject<BirdIDErrorModel>(httpResponseContent);
						// Missing or unlisted codes leave the switch and continue to the catch-all
						// checks.
						switch(error.Detail?.Code ?? default(BirdIDErrorCodes)) {
							case BirdIDErrorCodes.INVALID_CLIENT_ID:
								return new TrustServiceBadClientCredentialsException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri);
							case BirdIDErrorCodes.INVALID_CREDENTIALS:
								return new TrustServiceBadPasswordException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri);
						}
					}
				} else if(serviceInfo.ProtocolVariant?.Equals("SafeID", StringComparison.OrdinalIgnoreCase) == true) {
					// SAFEID does not provide machine parseable errors
					if(httpResponseContent.IndexOf("Credenciais inválidas", StringComparison.OrdinalIgnoreCase) >= 0 ||
						httpResponseContent.IndexOf("Verifique o client_id e client_secret", StringComparison.OrdinalIgnoreCase) >= 0) {
						// "Credenciais inválidas" ➜ "Invalid credentials (incorrect client_id and/or client_secret)"
						// "Verifique o client_id e client_secret" ➜ "Check the client_id and client_secret"
						return new TrustServiceBadClientCredentialsException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri);
					}
				} else if(serviceInfo.ProtocolVariant?.Equals("VIDaaS", StringComparison.OrdinalIgnoreCase) == true) {
					// VIDaaS does not provide machine parseable errors
					if(httpResponseContent.IndexOf("invalid_client", StringComparison.OrdinalIgnoreCase) >= 0) {
						// "invalid_client" ➜ "Incorrect client_id and/or client_secret"
						return new TrustServiceBadClientCredentialsException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri);
					}
				} else if(serviceInfo.ProtocolVariant?.Equals("GovBR", StringComparison.OrdinalIgnoreCase) == true) {
					// "gov.br" may provide messages that indicate the citizen denied the signature
					if(httpResponseContent.IndexOf("Cidadão", StringComparison.OrdinalIgnoreCase) >= 0) {
						return new TrustServiceSignatureForbiddenException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri, httpResponseContent);
					}
				}
				// Catch-alls
				if(httpResponse.StatusCode == HttpStatusCode.Forbidden) {
					return new TrustServiceBadClientCredentialsException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri, response: httpResponseContent);
				}
			} catch(Exception exParse) {
				LogError(exParse, "Could not parse trust service error response");
			}
			return new TrustServiceHttpErrorException(serviceInfo.Service, httpRequest.Method, httpRequest.RequestUri.AbsoluteUri, httpResponse.StatusCode, httpResponseContent);
		}

		/// <summary>
		/// Maps the session type to an OAuth scope; StartAuth overrides this value for GovBR.
		/// </summary>
		private static string getScope(TrustServiceSessionTypes sessionType) {
			switch(sessionType) {
				case TrustServiceSessionTypes.SingleSignature:
					return "single_signature";
				case TrustServiceSessionTypes.MultiSignature:
					return "multi_signature";
				case TrustServiceSessionTypes.SignatureSession:
					return "signature_session";
				case TrustServiceSessionTypes.AuthenticationSession:
					return "authentication_session";
				case TrustServiceSessionTypes.AdvancedElectronicSignature:
					return Constants.Scopes.AdvancedElectronicSignature;
				default:
					throw new NotSupportedException();
			}
		}

		private TrustServiceConfig getServiceConfig(TrustServiceName service) {
			TrustServiceConfig serviceConfig;
			if(!ServiceConfigs.TryGetValue(service, out serviceConfig)) {
				// Reached for any service missing from Options.Services.
				throw new InvalidOperationException($"Trust service '{service}' is not configured");
			}
			return serviceConfig;
		}

		private string protectObject<T>(T obj, string purpose) {
			// Compact JSON with AuthState's short property names keeps the state token, and the
			// URL it rides in, short.
			var json = JsonConvert.SerializeObject(obj, Formatting.None);
			return Base64Url.Encode(Protect(Encoding.UTF8.GetBytes(json), purpose));
		}

		private T unprotectObject<T>(string protectedData, string purpose) {
			var json = Encoding.UTF8.GetString(Unprotect(Base64Url.Decode(protectedData), purpose));
			return JsonConvert.DeserializeObject<T>(json);
		}

		protected void LogError(Exception exception, string message, Guid? correlationId = null) {
			Log(LogLevels.Error, message, exception, correlationId);
		}

		protected void LogWarning(Exception exception, string message, Guid? correlationId = null) {
			Log(LogLevels.Warning, message, exception, correlationId);
		}

		protected void LogWarning(string message, Guid? correlationId = null) {
			Log(LogLevels.Warning, message, null, correlationId);
		}

		protected void LogInformation(string message, Guid? correlationId = null) {
			Log(LogLevels.Info, message, null, correlationId);
		}

		protected void LogTrace(string message, Guid? correlationId = null) {
			Log(LogLevels.Trace, message, null, correlationId);
		}

		private string getServiceNames() {
			return string.Join(", ", Options.Services.Select(s => s.Service));
		}

		/// <summary>
		/// Never throws: any failure becomes a "DUMP ERROR" text, so tracing cannot break the
		/// request. The body is read only when sensitive logging is on.
		/// </summary>
		private async Task<string> tryDumpHttpRequestMessageAsync(HttpRequestMessage request) {
			try {
				var sb = new StringBuilder();
				sb.AppendLine($"URL: {request.RequestUri}");
				sb.AppendLine($"Method: {request.Method}");
				dumpHttpHeaders(sb, request.Headers);
				if(request.Content == null) {
					sb.AppendLine("Body: (none)");
				} else {
					if(Options.SensitiveDataLoggingEnabled) {
						var body = await request.Content.ReadAsStringAsync();
						sb.AppendLine("Body:");
						sb.AppendLine(body);
					} else {
						sb.AppendLine("Body: (redacted)");
					}
				}
				return sb.ToString();
			} catch(Exception ex) {
				return formatDumpException(ex);
			}
		}

		private async Task<string> tryDumpHttpResponseMessageAsync(HttpResponseMessage response) {
			try {
				var sb = new StringBuilder();
				sb.AppendLine($"Status code: {(int)response.StatusCode} ({response.StatusCode})");
				dumpHttpHeaders(sb, response.Headers);
				if(response.Content == null) {
					sb.AppendLine("Body: (none)");
				} else {
					if(Options.SensitiveDataLoggingEnabled) {
						var body = await response.Content.ReadAsStringAsync();
						sb.AppendLine("Body:");
						sb.AppendLine(body);
					} else {
						sb.AppendLine("Body: (redacted)");
					}
				}
				return sb.ToString();
			} catch(Exception ex) {
				return formatDumpException(ex);
			}
		}

		/// <summary>
		/// Without sensitive logging, a copy is logged with ClientSecret reduced to its length.
		/// Option fields not copied here show their default values in the dump.
		/// </summary>
		private static string tryDumpOptions(TrustServicesOptions options) {
			try {
				TrustServicesOptions filteredOptions;
				if(options.SensitiveDataLoggingEnabled) {
					filteredOptions = options;
				} else {
					filteredOptions = new TrustServicesOptions() {
						DiscoveryTimeout = options.DiscoveryTimeout,
						SensitiveDataLoggingEnabled = options.SensitiveDataLoggingEnabled,
						Services = options.Services?.ConvertAll(s => new TrustServiceConfig() {
							BadgeUrl = s.BadgeUrl,
							ClientId = s.ClientId,
							ClientSecret = getSensitiveValue(s.ClientSecret, sensitiveDataLoggingEnabled: false),
							Endpoint = s.Endpoint,
							ProtocolVariant = s.ProtocolVariant,
							Provider = s.Provider,
							Service = s.Service
						})
					};
				}
				return JsonConvert.SerializeObject(filteredOptions);
			} catch(Exception ex) {
				return formatDumpException(ex);
			}
		}

		private void dumpHttpHeaders(StringBuilder s, HttpHeaders headers) {
			if(!headers.Any()) {
				s.AppendLine("Headers: (none)");
			} else {
				s.AppendLine($"Headers ({headers.Count()}):");
				foreach(var h in headers) {
					// Names and values are JSON-encoded so quotes and line breaks stay on one log
					// line. Values are redacted to their length unless sensitive logging is on; a
					// 20-character token, for example, shows as "(redacted:20)".
					s.AppendLine($"{JsonConvert.SerializeObject(h.Key)}: {JsonConvert.SerializeObject(h.Value.Select(v => getSensitiveValue(v)))}");
				}
			}
		}

		private static string formatDumpException(Exception ex) {
			return $"DUMP ERROR: {ex}";
		}

		private string getSensitiveValue(string value) {
			return getSensitiveValue(value, Options.SensitiveDataLoggingEnabled);
		}

		/// <summary>
		/// Null and empty values pass through unchanged, so the log still shows whether a value was
		/// present.
		/// </summary>
		private static string getSensitiveValue(string value, bool sensitiveDataLoggingEnabled) {
			if(string.IsNullOrEmpty(value)) {
				return value;
			}
			if(!sensitiveDataLoggingEnabled) {
				return $"(redacted:{value.Length})";
			}
			return value;
		}

		/// <summary>
		/// State stored in the Login Redirection to be verified after the Login Callback.
		/// </summary>
		private class AuthState {

			[JsonProperty("u")]
			public string Username { get; set; }

			[JsonProperty("ru")]
			public string RedirectUrl { get; set; }

			[JsonProperty("cv")]
			public string CodeVerifier { get; set; }

			[JsonIgnore]
			public TrustServiceName Service { get; set; }

			[JsonProperty("s")]
			public string ServiceName {
				get {
					return Service?.Name;
				}
				set {
					Service = value == null ? null : new TrustServiceName(value);
				}
			}

			[JsonProperty("cs")]
			public string CustomState { get; set; }

			[JsonProperty("st")]
			public TrustServiceSessionTypes SessionType { get; set; }

			[JsonProperty("l")]
			public int? LifetimeSeconds { get; set; }
		}

		/// <summary>
		/// Timestamp is set when the entry is built, right after discovery. Cache hits return this
		/// same list instance to every caller.
		/// </summary>
		private class CertificatesCache {
			public DateTimeOffset Timestamp { get; }
			public List<TrustServicePKCertificate> Certificates { get; }
			public CertificatesCache(List<TrustServicePKCertificate> certificates) {
				Certificates = certificates;
				Timestamp = DateTimeOffset.Now;
			}
		}
	}
}
