/*
 * Runs HTTP requests and recovers from proxy authentication challenges. Each PerformRequest
 * overload loops: it sends with the proxy stored in _proxy, and on a 407 it calls configureProxy,
 * which reads the Proxy-Authenticate scheme, installs new proxy credentials, and lets the loop
 * retry. Negotiate uses the current Windows identity. Basic tries the credential store once per
 * proxy URI, then falls back to the dialog. The proxy fields are shared by all requests on the
 * instance and are replaced under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.WebPKI.API {
    public class HttpManager {

        /// <summary>
        /// Proxy used by every new request; null until the first 407 is handled, so requests go out
        /// without an explicit proxy until then.
        /// </summary>
        private IWebProxy _proxy;
        private Uri _proxyUri;
        private INetworkCredentialStore _networkCredentialStore;
        private string _credentialsDialogTitle;

        private object _proxyConfigurationLock = new object();
        /// <summary>
        /// Auth URIs already looked up in the credential store, so later challenges for the same
        /// URI go straight to the dialog.
        /// </summary>
        private List<Uri> _triedToLoad = new List<Uri>();

        /// <summary>
        /// The credential store is optional; without it nothing is saved and the dialog hides its
        /// save checkbox.
        /// </summary>
        public HttpManager(string credentialsDialogTitle, INetworkCredentialStore networkCredentialStore = null) {
            if (credentialsDialogTitle == null) {
                throw new ArgumentNullException("credentialsDialogTitle");
            }
            _credentialsDialogTitle = credentialsDialogTitle;
            _networkCredentialStore = networkCredentialStore;
        }

        private bool shouldSaveCredentials() {
            return _networkCredentialStore != null;
        }

        public T PerformRequest<T>(Uri serviceUri, Func<HttpClient, Uri, T> userFunction) {
            return PerformRequest(serviceUri, (httpClient, _, __) => userFunction(httpClient, serviceUri));
        }

        /// <summary>
        /// Builds a fresh handler and client on each attempt so a newly configured proxy takes
        /// effect. The user function may throw a request exception directly or wrapped in an
        /// AggregateException; only a 407 inside it causes a retry, and every other failure is
        /// rethrown.
        /// </summary>
        public T PerformRequest<T>(Uri serviceUri, Func<HttpClient, HttpClientHandler, Uri, T> userFunction) {

            Util.Trace("HttpManager.PerformRequest({0})", serviceUri.ToString());

            int proxyConfigurationAttemptCounter = 0;
            
            while (true) {

                Util.Trace("loop iteration {0}", proxyConfigurationAttemptCounter.ToString());

                var currentProxy = _proxy;

                HttpClientHandler handler = new HttpClientHandler();
                if (currentProxy != null) {
                    handler.Proxy = currentProxy;
                    handler.PreAuthenticate = true;
                }

                HttpClient httpClient = new HttpClient(handler);

                try {
                    return userFunction(httpClient, handler, serviceUri);
                } catch (Exception e) {
                    HttpRequestException httpx = null;
                    if (e is HttpRequestException) {
                        httpx = e as HttpRequestException;
                    } else if (e is AggregateException) {
                        httpx = (HttpRequestException)(e as AggregateException)
                                .InnerExceptions
                                .FirstOrDefault(x => x is HttpRequestException);
                    }

                    if (httpx != null) {
                        var webEx = httpx.InnerException as WebException;
                        var webResp = webEx?.Response as HttpWebResponse;
                        // Only a 407 carried by a WebException response is handled; a missing
                        // response or any other status falls through to the rethrow.
                        if (webResp?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                            Util.Trace("407 received");
                            // The counter is incremented before the call, so the first 407 is
                            // attempt 1.
                            configureProxy(serviceUri, (WebException)httpx.InnerException,
                                ++proxyConfigurationAttemptCounter);
                            continue;
                        }
                    }
                    throw;
                }
            }
        }

        
        /// <summary>
        /// Same retry loop for requests sent through PkiHttpRequest; here the loop checks the
        /// returned response's status, and any status other than 407 is handed back to the caller.
        /// </summary>
        public HttpWebResponse PerformRequest(Uri serviceUri, HttpRequestOptions options) {

            Util.Trace("HttpManager.PerformRequest({0})", serviceUri.ToString());

            int proxyConfigurationAttemptCounter = 0;

            while (true) {

                Util.Trace("loop iteration {0}", proxyConfigurationAttemptCounter.ToString());

                var currentProxy = _proxy;

                WebException exception = null;
                var response = new PkiHttpRequest().DoRequest(options, serviceUri, currentProxy, out exception);

                if (response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired) {
                    return response;
                }

                configureProxy(serviceUri, response, ++proxyConfigurationAttemptCounter, exception);

            }
        }

        private void configureProxy(Uri serviceUri, WebException webException,
            int proxyConfigurationAttemptCounter) {

            var httpResponse = (HttpWebResponse)webException.Response;
            configureProxy(serviceUri, httpResponse, proxyConfigurationAttemptCounter, webException);
        }


        /// <summary>
        /// Chooses new proxy credentials from the challenge scheme. Negotiate and Basic are
        /// handled; any other scheme throws NotSupportedException, and a cancelled dialog throws a
        /// UserCancelled WebPkiException.
        /// </summary>
        private void configureProxy(Uri serviceUri, HttpWebResponse httpResponse, 
            int proxyConfigurationAttemptCounter, WebException originalException) {

            var usedProxy = _proxy;

            Util.Trace("acquiring proxy configuration lock");

            lock (_proxyConfigurationLock) {

                // Another request replaced the proxy while this call waited for the lock, so
                // returning lets the caller retry with the new setting instead of prompting again.
                if (this._proxy != usedProxy) {
                    return;
                }

                var authUri = httpResponse.ResponseUri;

                // For a header such as Basic realm="corp", Scheme is Basic and Parameter holds
                // realm="corp".
                var proxyAuthInfo = AuthenticationHeaderValue.Parse(httpResponse.Headers[HttpResponseHeader.ProxyAuthenticate]);
                var scheme = proxyAuthInfo.Scheme;
                IWebProxy newProxy;
                Uri newProxyUri = null;

                if (scheme.Equals("Negotiate", StringComparison.OrdinalIgnoreCase)) {

                    Util.Trace("configuring default credentials");

                    // Default credentials get one chance: a second 407 in the same request,
                    // counter 2, ends the loop with an exception.
                    if (proxyConfigurationAttemptCounter > 1) {
                        throw new Exception("repetition on proxy auth attempt", originalException);
                    }

                    newProxy = WebRequest.GetSystemWebProxy();
                    newProxy.Credentials = CredentialCache.DefaultCredentials;

                } else if (scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase)) {
                    
                    Util.Trace("configuring basic auth");

                    // A 407 while stored Basic credentials were in use is treated as their
                    // rejection, so they are removed from the store; errors here are only logged.
                    if (_proxyUri != null && shouldSaveCredentials()) {
                        try {
                            _networkCredentialStore.Clear(_proxyUri);
                        } catch {
                            Util.Log("error clearing credentials, ignoring");
                        }
                    }

                    NetworkCredential credentials = null;
                    // The store is consulted at most once per auth URI for this instance; a failed
                    // or empty load leaves credentials null and leads to the dialog.
                    if (!_triedToLoad.Contains(authUri)) {
                        try {
                            credentials = _networkCredentialStore.Load(authUri);
                        } catch {
                            Util.Log("error loading credentials, ignoring");
                        } finally {
                            _triedToLoad.Add(authUri);
                        }
                    }

                    if (credentials == null) {

                        Util.Log("calling credentials UI");

                        bool chkRemember = true;
                        if (!CredentialsDialog.GetCredentialsVistaAndUp(_credentialsDialogTitle,
                                getProxyAuthRequestMessage(authUri, proxyAuthInfo),
                                out credentials, shouldSaveCredentials(), ref chkRemember)) {

                            throw new WebPki.CommonApi.WebPkiException("proxy auth cancel by user", WebPki.CommonApi.ErrorCodes.UserCancelled) {
                                UserMessage = Language.GetString(Messages.UserCancelled)
                            };

                        }

                        // Saved only when a store exists and the checkbox stayed checked; a
                        // failure to save does not stop the request.
                        if (shouldSaveCredentials() && chkRemember) {
                            try {
                                _networkCredentialStore.Save(authUri, credentials);
                            } catch {
                                Util.Log("error saving credentials, ignoring");
                            }
                        }

                    }

                    // The system proxy settings are used with the chosen credentials, and the auth
                    // URI is remembered so a later 407 can clear them.
                    newProxy = WebRequest.GetSystemWebProxy();
                    newProxy.Credentials = credentials;

                    newProxyUri = authUri;

                } else {
                    throw new NotSupportedException("proxy type " + proxyAuthInfo.Scheme + " not supported", originalException);
                }

                Util.Trace("setting new proxy configuration");

                _proxy = newProxy;
                _proxyUri = newProxyUri;

            }
        }

        /// <summary>
        /// Builds the dialog text from the proxy host, the realm when the challenge parameter has
        /// one, and a warning when the proxy URI uses plain http.
        /// </summary>
        private static string getProxyAuthRequestMessage(Uri authUri, AuthenticationHeaderValue proxyAuthInfo) {
            
            StringBuilder sb = new StringBuilder();

            sb.Append(Language.GetString(Messages.ProxyServer, authUri == null ? string.Empty : (authUri.Host + "\n\n")));

            var match = Regex.Match(proxyAuthInfo.Parameter, "realm=\"(.+?)\"", RegexOptions.IgnoreCase);
            if (match.Success) {
                sb.Append(Language.GetString(Messages.ProxyAuth, match.Groups[1].Value));
            }

            if (authUri?.Scheme == Uri.UriSchemeHttp) {
                sb.AppendLine();
                sb.Append(Language.GetString(Messages.ProxyHttpWarning));
            }

            return sb.ToString();
            
        }
    }

}
