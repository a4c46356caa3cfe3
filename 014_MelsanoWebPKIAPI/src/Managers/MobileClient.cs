/*
 * Sends signing and certificate-read commands to a remote device through a cloud session and
 * blocks until the device answers. Each command is wrapped in a CommandMessage, AES-encrypted with
 * the device key and posted under a fresh request id. pollResponse then fetches messages from the
 * session until one carries that id or the timeout passes. It decrypts the reply and turns a
 * failed result into a WebPkiException. Connect must be called first, because both command methods
 * check the connected flag before sending.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Melsano.Pki;
using Melsano.WebPki.CommonApi;
using System.Threading;
using System.Text;

namespace Melsano.WebPKI.API.Managers {
    public class MobileClient {
        #region Private Fields

        /// <summary>
        /// Upper bound on how long pollResponse waits for the matching reply before it throws a
        /// RequestTimeout error.
        /// </summary>
        private TimeSpan _timeout = TimeSpan.FromSeconds(60);
        private Uri _cloudUri = new Uri(BuildConfig.CloudUrl);
        private RemoteDevice _Device;
        private HttpManager _httpManager;
        private bool _connected = false;

        #endregion Private Fields

        #region Private Properties

        /// <summary>
        /// Session address built from the cloud URL and the device's session id; the post and get
        /// endpoints are resolved relative to it on every access, so they follow any change to
        /// SessionId.
        /// </summary>
        private Uri uriSession {
            get {
                return new Uri(_cloudUri, string.Format(t.A(1677250479), _Device.SessionId));
            }
        }

        private Uri _uriPostApi {
            get {
                return new Uri(uriSession, t.A(1677250135));
            }
        }

        private Uri _uriGetApi {
            get {
                return new Uri(uriSession, t.A(1677250118));
            }
        }

        #endregion Private Properties

        #region Constructor

        public MobileClient(RemoteDevice device) {
            _Device = device;
            // All HTTP traffic goes through this manager, which is given a network credential
            // store under the application's registry key.
            _httpManager = new HttpManager(Config.ProductDisplayName, new RegistryNetworkCredentialStore(Config.AppRegKey, t.A(1677261856)));
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Only sets the flag that checkConnected tests and makes no network call, so connection
        /// problems first show up on the first request.
        /// </summary>
        public bool Connect() {
            _connected = true;
            return _connected;
        }

        #endregion Public Methods

        #region Webpki methods

        public byte[] SignHash(byte[] certThumbprint, DigestAlgorithm digestAlgorithm, byte[] hash) {
            checkConnected();

            SignHashRequest request = new SignHashRequest {
                CertificateThumbprint = certThumbprint,
                DigestAlgorithm = digestAlgorithm.Oid,
                Hash = hash
            };

            Guid requestId = sendRequest(t.A(1677250166), request);
            string strSigned = pollResponse<string>(requestId);

            // The reply is taken as a Base64 string of the signature bytes; a malformed string
            // makes FromBase64String throw FormatException.
            return Convert.FromBase64String(strSigned);
        }

        public PKCertificate ReadCertificate(byte[] certThumbprint) {
            checkConnected();

            ReadCertificateRequest request = new ReadCertificateRequest() {
                CertificateThumbprint = certThumbprint
            };

            Guid requestId = sendRequest(t.A(1677250145), request);

            return CommonUtil.DecodeCertificate(pollResponse<string>(requestId));
        }

        #endregion Webpki methods

        #region Communication

        private void checkReponse(HttpResponseMessage response, string command, Uri uri) {
            // A non-success status is logged with the command and URI, then raised as a
            // WebPkiException with the UnhandledException code.
            if(!response.IsSuccessStatusCode) {
                Util.Log(string.Format(t.A(1677250059), response.StatusCode, command, uri.AbsoluteUri));
                throw new WebPkiException(string.Format(t.A(1677250261), response.StatusCode), ErrorCodes.UnhandledException);
            }
        }

        private void checkConnected() {
            if(!_connected) {
                throw new WebPkiException(t.A(1677250203), ErrorCodes.UnhandledException);
            }
        }

        private Guid sendRequest(string command, object request) {
            // The same id goes into the outer MessageData and inside the encrypted command, and
            // pollResponse matches replies against it.
            Guid requestId = Guid.NewGuid();
            HttpResponseMessage response = _httpManager.PerformRequest(_uriPostApi, (client, handler, uri) => {
                // Result blocks the calling thread until the post completes, so sendRequest
                // returns only after the server has answered.
                return client.PostAsync(uri.ToString(), asJson(new MessageData {
                    Id = requestId.ToString(),
                    Content = Crypto.AesEncryptMessage(new CommandMessage {
                        Command = command,
                        Domain = CurrentRequest.Domain,
                        License = CurrentRequest.License,
                        KeepAlive = true,
                        RequestId = requestId.ToString(),
                        Request = request
                    }.ToJson(), _Device.Key)
                })).Result;
            });

            checkReponse(response, command, _uriPostApi);

            return requestId;
        }

        private StringContent asJson(object o) {
            return new StringContent(o.ToJson(), Encoding.UTF8, t.A(1677250236));
        }

        private T pollResponse<T>(Guid requestid) {
            MessageData message = null;
            Exception exception = null;
            bool timedOut = false;

            AutoResetEvent waitHandle = new AutoResetEvent(false);

            Thread _worker = new Thread(
                delegate () {
                    try {
                        // Loops until a message with the matching id arrives or the caller sets
                        // timedOut; each fetch overwrites message, so a reply with another id is
                        // simply replaced by the next one.
                        while(!timedOut && (message == null || message.Id != requestid.ToString())) {
                            // wait a while between the requests to not overload server
                            Thread.Sleep(TimeSpan.FromSeconds(3));

                            HttpResponseMessage response = _httpManager.PerformRequest(_uriGetApi, (client, handler, uri) => {
                                return client.GetAsync(_uriGetApi.ToString()).Result;
                            });

                            message = JsonConvert.DeserializeObject<MessageData>(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                    catch(Exception ex) {
                        exception = ex;
                    }
                    finally {
                        // Runs whether the loop ended by a match or by an exception, so the
                        // waiting caller is always released before the timeout when the worker
                        // finishes.
                        waitHandle.Set();
                    }
                });

            _worker.IsBackground = true;
            _worker.Start();

            // On timeout the worker is told to stop after its current attempt; with the
            // 60 second default and a 3 second pause that is about 20 attempts.
            if(!waitHandle.WaitOne(_timeout)) {
                // The worker checks this flag only between attempts, so it can keep running in the
                // background after the caller has already thrown.
                timedOut = true;
                exception = new WebPkiException(string.Format(t.A(1677250215), _timeout), ErrorCodes.RequestTimeout);
            }

            if(exception != null) {
                throw exception;
            }

            // Reached only when the worker signalled without error, so message holds the matching
            // reply, which is decrypted with the device key and parsed as a CommandResult.
            CommandResult response2 = JsonConvert.DeserializeObject<CommandResult>(Crypto.AesDecryptMessage(message.Content, _Device.Key));

            if(!response2.Success) {
                if(response2.Exception != null) {
                    ErrorCodes error;
                    // A fixed substring is removed from the remote error code before it is parsed
                    // as an ErrorCodes name; any name that does not parse falls back to
                    // UnhandledException.
                    if (!Enum.TryParse<ErrorCodes>(response2.Exception.Code.Replace(t.A(1677248891), string.Empty), out error))
                        error = ErrorCodes.UnhandledException;
                    throw new WebPkiException(response2.Exception.Message, error);
                } else {
                    // A failure that carries no exception details still becomes a WebPkiException,
                    // with a fixed message.
                    throw new WebPkiException(t.A(1677248883), ErrorCodes.UnhandledException);
                }
            }

            // The cast only unboxes or casts the stored object; it does not convert it, so
            // T must match the runtime type of Response.
            return (T)response2.Response;
        }

        #endregion Communication
    }
}
