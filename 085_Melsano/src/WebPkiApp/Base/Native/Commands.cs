/*
 * Runs commands that arrive as named messages from a web page and returns their results, mostly
 * certificate listing and signing with the device's stored keys. The constructor finds every
 * method marked with CommandAttribute by reflection, and ExecuteAsync turns each message's request
 * into that method's single parameter, invokes it and unwraps the ResultWrapper it returns.
 * ExecuteAsync records the caller's domain before invoking, so the domain whitelist check inside
 * each command tests the page that sent it. Signing commands also check the geolocation permission
 * rules and then post the signature with the device location through IslaClient. The static
 * scripts and response builders form the JavaScript side of the bridge, injected into the page and
 * used to hand results back.
 */
using Melsano.Pki;
using Melsano.WebPki.CommonApi;
using Melsano.WebPki.MobileSdk.Models;
using Melsano.Xam.XLogger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Melsano.WebPkiApp.Base.Clients;
using Melsano.CrossPki;
using ErrorCodes = Melsano.WebPki.CommonApi.ErrorCodes;
using ImportCertificateRequest = Melsano.WebPki.MobileSdk.Models.ImportCertificateRequest;
using ValidationException = Melsano.WebPki.MobileSdk.Models.ValidationException;

namespace Melsano.WebPkiApp.Base.Native {
    public class Commands : CommandsBase {

        /// <summary>
        /// Allowed prefixes for SignWithTelreTo; each ends with a slash, so a match also fixes
        /// where the host name ends.
        /// </summary>
        private static readonly string[] melsanoTelreToUrls = new string[] {
            "https://pki.rest/",
            "https://telreto.vendor.example/",
            "https://telretobeta.vendor.example/",
            "https://telreto.com/",
            "https://www.telreto.com/"
        };

        /// <summary>
        /// The handler name that iOSAppInteractionScript posts messages to.
        /// </summary>
        internal const string InvokeAppScriptFunctionName = "invokeApp";

        public string OS => DeviceInfo.Platform.ToString();
        /// <summary>
        /// When true, ListCertificates passes false as the second argument of ToModel.
        /// </summary>
        public bool IsAppIntegration { get; set; }

        public string Version { get; } = "3.0.1";

        /// <summary>
        /// Maps a command name to the method that runs it; keys compare without regard to case, so
        /// "listcertificates" finds ListCertificates.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> commands;

        // Useful to verify if the page that is calling the app is on the configured domains list
        private string pageDomain;

        /// <summary>
        /// Fills the command table in two passes so that methods declared on the runtime type take
        /// the name before methods inherited from base classes.
        /// </summary>
        public Commands() {

            commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

            // First pass: only methods declared on the runtime type itself; if overloads share a
            // name, one of them replaces the others.
            GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => m.GetCustomAttributes(typeof(CommandAttribute), true).Length > 0)
                .ToList()
                .ForEach(m => { commands[m.Name] = m; });

            // Second pass adds inherited commands, skipping names the first pass already took, so
            // a derived method hides a base method of the same name.
            GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m.GetCustomAttributes(typeof(CommandAttribute), true).Length > 0 && !commands.ContainsKey(m.Name))
                .ToList()
                .ForEach(m => { commands[m.Name] = m; });
        }

        /// <summary>
        /// Dispatches one message: looks up the method, converts Request to its parameter type,
        /// invokes it and awaits the Task&lt;ResultWrapper&gt; it must return.
        /// </summary>
        public async Task<object> ExecuteAsync(CommandMessage command) {

            MethodInfo method;
            // An unknown name fails with SdkCommandUnknown before any state changes, so pageDomain
            // keeps the previous command's value.
            if (!commands.TryGetValue(command.Command, out method))
                throw new WebPkiException("Unknown command: " + command.Command, ErrorCodes.SdkCommandUnknown);

            // Must be set before invoking, since checkDomainsWhitelist reads this field during the
            // command.
            pageDomain = command.Domain;

            var methodParams = method.GetParameters();

            // Only the first parameter is used; every command takes zero or one argument.
            Type requestType;
            if (methodParams.Length == 0) {
                requestType = null;
            } else {
                requestType = methodParams.First().ParameterType;
            }

            Logger.Info("Executing command: " + command.Command);

            object resultTask;
            try {
                if (requestType == null) {

                    resultTask = method.Invoke(this, null);

                } else if (requestType == typeof(string)) {

                    string requestString = (string)command.Request;
                    resultTask = method.Invoke(this, new object[] { requestString });

                } else if (requestType == typeof(byte[])) {

                    // Byte-array commands receive the request as a Base64 string, e.g. "AQI="
                    // becomes { 1, 2 }.
                    byte[] requestByteArray = Convert.FromBase64String((string)command.Request);
                    resultTask = method.Invoke(this, new object[] { requestByteArray });

                } else {
                    // Other request types arrive as JSON tokens and are bound to the parameter
                    // type; a null request passes null, and the command then fails on its first
                    // field access.
                    object request = command.Request == null ? null : ((JToken)command.Request).ToObject(requestType);
                    resultTask = method.Invoke(this, new object[] { request });
                };
            } catch (TargetInvocationException ex) {
                // Reflection wraps exceptions thrown by the command; rethrowing the inner one lets
                // callers see the WebPkiException and its error code.
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw;
            }

            // Every command returns Task<ResultWrapper>; the wrapper is needed because a
            // Task<byte[]> or Task<List<...>> could not be cast to one common awaited type.
            var result = await (resultTask as Task<ResultWrapper>);

            Logger.Debug("Command executed");

            // Only the payload goes back to the caller; the wrapper is discarded.
            return result.Result;
        }

        #region Commands

        /// <summary>
        /// Reports the bridge version and the platform name; the request's contents are not read.
        /// </summary>
        [Command]
        public Task<ResultWrapper> GetInfo(GetInfoRequest request) {
            return ResultWrapper.CreateTaskResult(new GetInfoResponse() {
                Version = Version,
                OS = OS
            });
        }

        /// <summary>
        /// Lists every stored certificate that has a private key, converted to the model sent to
        /// the page.
        /// </summary>
        [Command]
        public Task<ResultWrapper> ListCertificates() {
            var certs = CrossCertificateStore.Current.GetCertificatesWithKey().ConvertAll(c => c.Certificate.ToModel(false, !IsAppIntegration));
            
            // For the log only: each thumbprint is shortened to its first six Base64 characters.
            var tps = certs.Select(c => Convert.ToBase64String(c.Thumbprint).Substring(0, 6) + "...");

            Logger.Debug(string.Format("Listed certificates TPs: {0} ({1})", certs.Count, string.Join(", ", tps)));

            return ResultWrapper.CreateTaskResult(certs);
        }

        /// <summary>
        /// Returns the DER bytes of the certificate matched by SHA-256 thumbprint, after the domain
        /// check.
        /// </summary>
        [Command]
        public Task<ResultWrapper> ReadCertificate(ReadCertificateRequest request) {
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException("The CertificateThumbprint field cannot be empty", ErrorCodes.SdkBadArgument);

            var mobileCert = LocateCertificate(request.CertificateThumbprint);
            checkDomainsWhitelist();
            return ResultWrapper.CreateTaskResult(mobileCert.Certificate.EncodedValue);
        }

        /// <summary>
        /// Signs raw data with the certificate's key; the CSP hashes it with the named digest
        /// algorithm.
        /// </summary>
        [Command]
        public async Task<ResultWrapper> SignData(SignDataRequest request) {
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException("The CertificateThumbprint field cannot be empty", ErrorCodes.SdkBadArgument);

            if (request.Data == null || request.Data.Length == 0)
                throw new WebPkiException("The Data field cannot be empty", ErrorCodes.SdkBadArgument);
            
            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException("The DigestAlgorithm field cannot be empty", ErrorCodes.SdkBadArgument);

            // Turns the algorithm name into a DigestAlgorithm; all three argument checks run
            // before this so empty fields give SdkBadArgument.
            DigestAlgorithm digestAlgorithm = CommonUtil.ResolveDigestAlgorithm(request.DigestAlgorithm);

            var mobileCert = LocateCertificate(request.CertificateThumbprint);
            checkDomainsWhitelist();

            // Certificate lookup and the domain check both happen before any key use, so a refused
            // page never reaches signing.
            var signer = mobileCert.GetSignatureCsp(digestAlgorithm);
            var signature = signer.SignData(request.Data);
            signer = null;
            // Runs after signing, so a missing mandatory location permission fails the command
            // even though a signature was produced.
            await checkGeoLocationRequired();
            sendIslaGeoLocationAsync(mobileCert.Certificate, signature);
            return ResultWrapper.Create(signature);
        }

        /// <summary>
        /// Signs a precomputed hash; SignWithTelreTo also goes through this method, so it inherits
        /// the domain and geolocation checks.
        /// </summary>
        [Command]
        public async Task<ResultWrapper> SignHash(SignHashRequest request) {
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException("The CertificateThumbprint field cannot be empty", ErrorCodes.SdkBadArgument);

            if (request.Hash == null || request.Hash.Length == 0)
                throw new WebPkiException("The Hash field cannot be empty", ErrorCodes.SdkBadArgument);

            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException("The DigestAlgorithm field cannot be empty", ErrorCodes.SdkBadArgument);

            DigestAlgorithm digestAlgorithm = CommonUtil.ResolveDigestAlgorithm(request.DigestAlgorithm);

            var mobileCert = LocateCertificate(request.CertificateThumbprint);
            checkDomainsWhitelist();

            var signer = mobileCert.GetSignatureCsp(digestAlgorithm);
            var signature = signer.SignHash(request.Hash);
            signer = null;
            await checkGeoLocationRequired();
            sendIslaGeoLocationAsync(mobileCert.Certificate, signature);
            return ResultWrapper.Create(signature);
        }

        /// <summary>
        /// Signs many hashes with one key and one CSP; the signatures come back in the same order
        /// as the batch.
        /// </summary>
        [Command]
        public async Task<ResultWrapper> SignHashBatch(SignHashBatchRequest request) {
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException("The CertificateThumbprint field cannot be empty", ErrorCodes.SdkBadArgument);

            if (request.Batch == null || request.Batch.Count == 0)
                throw new WebPkiException("The Batch field cannot be empty", ErrorCodes.SdkBadArgument);

            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException("The DigestAlgorithm field cannot be empty", ErrorCodes.SdkBadArgument);

            DigestAlgorithm digestAlgorithm = CommonUtil.ResolveDigestAlgorithm(request.DigestAlgorithm);

            var mobileCert = LocateCertificate(request.CertificateThumbprint);
            checkDomainsWhitelist();

            var signer = mobileCert.GetSignatureCsp(digestAlgorithm);

            var response = new SignHashBatchResponse {
                Signatures = new List<byte[]>()
            };
            foreach (var hash in request.Batch) {
                response.Signatures.Add(signer.SignHash(hash));
            }
            await checkGeoLocationRequired();
            // Posts one Isla record per signature, each with the same certificate.
            response.Signatures.ForEach(s => sendIslaGeoLocationAsync(mobileCert.Certificate, s));
            return ResultWrapper.Create(response);
        }

        /// <summary>
        /// Signs with a key picked by PrivateKeyId rather than by certificate: the data is hashed
        /// here and the hash is signed in signHashWithKey.
        /// </summary>
        [Command]
        public Task<ResultWrapper> KeySignData(KeySignDataRequest request) {
            if (request.Data == null || request.Data.Length == 0)
                throw new WebPkiException("The Data field cannot be empty", ErrorCodes.SdkBadArgument);

            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException("The DigestAlgorithm field cannot be empty", ErrorCodes.SdkBadArgument);

            DigestAlgorithm digestAlgorithm = CommonUtil.ResolveDigestAlgorithm(request.DigestAlgorithm);

            checkDomainsWhitelist();

            var hash = digestAlgorithm.ComputeHash(request.Data);

            return ResultWrapper.CreateTaskResult(signHashWithKey(request, hash, digestAlgorithm));
        }

        /// <summary>
        /// Like KeySignData but the caller supplies the hash; DigestAlgorithm is resolved without
        /// an emptiness check.
        /// </summary>
        [Command]
        public Task<ResultWrapper> KeySignHash(KeySignHashRequest request) {
            if (request.Hash == null || request.Hash.Length == 0)
                throw new WebPkiException("The Hash field cannot be empty", ErrorCodes.SdkBadArgument);

            DigestAlgorithm digestAlgorithm = CommonUtil.ResolveDigestAlgorithm(request.DigestAlgorithm);

            checkDomainsWhitelist();

            return ResultWrapper.CreateTaskResult(signHashWithKey(request, request.Hash, digestAlgorithm));
        }

        /// <summary>
        /// Same as AuthorizeSignatures under another command name.
        /// </summary>
        [Command]
        public Task<ResultWrapper> PreauthorizeSignatures(AuthorizeSignaturesRequest request) {
            return AuthorizeSignatures(request);
        }

        /// <summary>
        /// Checks that the certificate exists and the page is allowed, then always answers
        /// Authorized = true with the certificate model; SignatureCount is only range-checked.
        /// </summary>
        [Command]
        public Task<ResultWrapper> AuthorizeSignatures(AuthorizeSignaturesRequest request) {
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException("The CertificateThumbprint field cannot be empty", ErrorCodes.SdkBadArgument);

            if (request.SignatureCount < 1)
                throw new WebPkiException("The SignatureCount argument must be at least 1", ErrorCodes.AuthorizeNegativeCount);

            var mobileCert = LocateCertificate(request.CertificateThumbprint);
            checkDomainsWhitelist();

            return ResultWrapper.CreateTaskResult(new AuthorizeSignaturesResponse {
                Authorized = true,
                Certificate = mobileCert.Certificate.ToModel(false, false)
            });
        }

        /// <summary>
        /// First step of enrolment: creates an RSA key pair of the requested size in the key store
        /// and returns a PEM CSR with the key id to pass later to ImportCertificate.
        /// </summary>
        [Command]
        public Task<ResultWrapper> GenerateSoftwareRsaKeyPair(GenerateSoftwareRsaKeyPairRequest request) {

            var keyPair = CrossKeyStore.Current.GenerateRsaKeyPair(request.KeySize);
            var csr = CrossKeyStore.GenerateCsr(keyPair);

            return ResultWrapper.CreateTaskResult(new GenerateKeyPairResponse {
                Csr = csr.GetPemEncoded(),
                PrivateKeyId = keyPair.KeyId
            });
        }

        /// <summary>
        /// Stores a certificate and links it to the key created by GenerateSoftwareRsaKeyPair
        /// through PrivateKeyId.
        /// </summary>
        [Command]
        public Task<ResultWrapper> ImportCertificate(ImportCertificateRequest request) {
            var cert = CommonUtil.DecodeCertificate(request.CertificateContent);
            CrossCertificateStore.Current.ImportCertificate(cert, request.PrivateKeyId);
            return ResultWrapper.CreateTaskResult(new ImportCertificateResponse() {
                Imported = true
            });
        }

        /// <summary>
        /// Completes a signature held by a remote service: obtain the hash to sign, sign it locally
        /// with SignHash, then post the signature, all keyed by request.Token.
        /// </summary>
        [Command]
        public async Task<ResultWrapper> SignWithTelreTo(SignWithTelreToRequest request) {
            var url = request.TelreToUrl;
            if (!string.IsNullOrEmpty(url) && !melsanoTelreToUrls.Any(u => (url.TrimEnd('/') + "/").StartsWith(u, StringComparison.OrdinalIgnoreCase)))
                throw new WebPkiException("The TelreToUrl is not one of the allowed URLs", ErrorCodes.SdkBadArgument);

            Logger.Info("Sign with TelreTo on URL " + url);

            byte[] certThumb;
            byte[] dataToSign;
            string digestAlgorithm;
            try {
                // With a thumbprint the page chose the certificate, so it is sent to the service,
                // which answers with the hash; without one the service says which certificate to
                // use.
                if (request.CertificateThumbprint != null && request.CertificateThumbprint.Length > 0) {
                    certThumb = request.CertificateThumbprint;
                    var mobileCert = LocateCertificate(certThumb);
                    Logger.Debug("Posting certificate");
                    var response = await TelreToClient.Instance.PostPendingSignatureCertificate(request.Token, mobileCert.Certificate.EncodedValue, request.TelreToUrl);
                    dataToSign = response.ToSignHash;
                    digestAlgorithm = response.DigestAlgorithmOid;
                } else {
                    Logger.Debug("Getting signature instructions");
                    var response = await TelreToClient.Instance.GetPendingSignatureCertificate(request.Token, request.TelreToUrl);
                    // The service gives the thumbprint as Base64; it must be a SHA-256 thumbprint
                    // to be found by LocateCertificate.
                    certThumb = Convert.FromBase64String(response.CertificateThumbprint);
                    dataToSign = response.ToSignHash;
                    digestAlgorithm = response.DigestAlgorithmOid;
                }
            } catch (ValidationException ex) {
                // Any failure while fetching, including a missing local certificate, becomes
                // SdkTelreToReadPendingSigFail; validation failures carry the service's error
                // summary.
                throw new WebPkiException("The selected certificate failed validation: " + ex.ValidationResults.ErrorsSummary, ErrorCodes.SdkTelreToReadPendingSigFail);
            } catch (Exception e) {
                throw new WebPkiException("Could not get pending signature", e, ErrorCodes.SdkTelreToReadPendingSigFail);
            }

            // Calling SignHash here rather than signing directly reuses its checks, domain
            // whitelist, geolocation permission and the Isla post.
            var signResponse = await this.SignHash(new SignHashRequest {
                CertificateThumbprint = certThumb,
                Hash = dataToSign,
                DigestAlgorithm = digestAlgorithm
            });

            // SignHash always puts the signature bytes in Result, so this cast yields the
            // signature.
            var signature = signResponse.Result as byte[];

            Logger.Debug("Posting signature");
            try {
                await TelreToClient.Instance.Sign(request.Token, signature, request.TelreToUrl);
            } catch (ValidationException ex) {
                throw new WebPkiException("The signature failed validation: " + ex.ValidationResults.ErrorsSummary, ErrorCodes.SdkTelreToSigValidationFail);
            } catch (Exception e) {
                throw new WebPkiException("Could not post signature to TELRETO", e, ErrorCodes.SdkTelreToPostSigFail);
            }
            // The token is returned so the page can match the completed signature.
            return ResultWrapper.Create(request.Token);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Finds the stored certificate with a private key whose SHA-256 thumbprint equals the
        /// given bytes.
        /// </summary>
        private PKCertificateWithKey LocateCertificate(byte[] thumbprint) {
            var mobileCerts = CrossCertificateStore.Current.GetCertificatesWithKey();

            // Byte-by-byte compare; a thumbprint of another hash length never matches.
            var res = mobileCerts.FirstOrDefault(c => thumbprint.SequenceEqual(c.Certificate.ThumbprintSHA256));
            
            // The error lists the first eight Base64 characters of each available thumbprint to
            // help match them against the request.
            if (res == null)
                throw new WebPkiException("No certificate was found with thumbprint (" + Convert.ToBase64String(thumbprint) + "). Available thumbprints: " + string.Join(",", mobileCerts.ConvertAll(c => Convert.ToBase64String(c.Certificate.ThumbprintSHA256).Substring(0, 8) + "...")), ErrorCodes.SdkNoCertValidForKey);
            
            Logger.Debug("Located cert: " + Convert.ToBase64String(thumbprint));
            return res;
        }


        /// <summary>
        /// Signs a digest with the key named by PrivateKeyId; no certificate is involved.
        /// </summary>
        private byte[] signHashWithKey(BaseKeySignRequest request, byte[] digestValue, DigestAlgorithm digestAlgorithm) {

            var privateKey = CrossKeyStore.Current.GetPrivateKey(request.PrivateKeyId);

            var signer = privateKey.GetSignatureCsp(digestAlgorithm);
            return signer.SignHash(digestValue);
        }

        /// <summary>
        /// Fails with SdkGeoLocationPermissionRequired only when the configuration makes location
        /// mandatory and the permission check does not succeed.
        /// </summary>
        private async Task checkGeoLocationRequired() {
            if (!await PermissionsUtil.CheckLocationAllowedAsync(WebPkiAppConnector.Configuration.IslaGeoLocationMandatory) && WebPkiAppConnector.Configuration.IslaGeoLocationMandatory) {
                throw new WebPkiException("Geo Location must be allowed in order to complete the operation", ErrorCodes.SdkGeoLocationPermissionRequired);
            }
        }

        /// <summary>
        /// Throws SdkDomainWhitelistViolation unless pageDomain matches a configured pattern; with
        /// no patterns configured every page passes.
        /// </summary>
        private void checkDomainsWhitelist() {
            if (WebPkiAppConnector.Configuration.DomainsWhitelist == null || !WebPkiAppConnector.Configuration.DomainsWhitelist.Any())
                return;
            if (string.IsNullOrEmpty(pageDomain)) {
                Logger.Warn("Got null or empty pageDomain");
                return;

            }

            // Each whitelist entry is a pattern tested by CommonUtil.CheckDomainPattern, and one
            // match is enough.
            if (WebPkiAppConnector.Configuration.DomainsWhitelist.Any(p => CommonUtil.CheckDomainPattern(pageDomain, p))) {
                return;
            }

            // The same text goes into UserMessage so it can be shown to the user as is.
            var msg = "Este site não está autorizado a usar certificados do App " + WebPkiAppConnector.Configuration.AppName + ": " + pageDomain;
            throw new WebPkiException(msg, ErrorCodes.SdkDomainWhitelistViolation) {
                UserMessage = msg
            };
        }

        /// <summary>
        /// Posts the signature with the signer certificate and the device location to IslaClient;
        /// it does nothing when location access is not allowed.
        /// </summary>
        private async Task sendIslaGeoLocationAsync(PKCertificate signerCertificate, byte[] signature) {
            if (!(await PermissionsUtil.IsLocationAllowedAsync()))
                return;

            Location location = null;
            TimeSpan positionTimeout = TimeSpan.FromSeconds(5);

            try {
                // The cached position is tried first; a fresh fix is requested only if there is
                // none, and waits up to five seconds.
                location = await Geolocation.GetLastKnownLocationAsync();

                // A timed-out fix is ignored and other errors are logged, so the post below still
                // runs with a null location.
                if (location == null) {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, positionTimeout));
                }

            } catch (TaskCanceledException) {

            } catch (Exception e) {
                Logger.Error(e, "Error while getting position");
            }

            await IslaClient.Instance.PostSignatureInfo(signerCertificate, signature, location);
        }
        #endregion 


        /// <summary>
        /// Builds the JavaScript call that passes an already-serialized response to the page
        /// handler, with no Android URL prefix.
        /// </summary>
        internal string GetProcessResponseScript(string response) {
            return $"{WebPkiObjCommandHandler}.processResponse({response});";
        }

        /// <summary>
        /// Declared above the script fields on purpose: static initializers run in text order, and
        /// the scripts interpolate this value.
        /// </summary>
        internal static readonly string WebPkiObjCommandHandler = "window.melsanoWebPkiAppBridge";

        /// <summary>
        /// Script injected into the page so that calling processRequest forwards a message to the
        /// native side of the current platform.
        /// </summary>
        internal static string AppInteractionScript {
            get {
                if (DeviceInfo.Platform == DevicePlatform.Android) {
                    return androidAppInteractionScript;
                }
                return iOSAppInteractionScript;
            }
        }
        /// <summary>
        /// Android version: creates the handler object if needed and forwards messages to the
        /// JavaScript interface named by JSAppInteractionObj.
        /// </summary>
        private static readonly string androidAppInteractionScript = $"if (typeof {WebPkiObjCommandHandler} === 'undefined') " +
                "{ " + $" {WebPkiObjCommandHandler} = {{}};" +
                "}" +
                $"{WebPkiObjCommandHandler}.processRequest = function(message) " +
                "{" +
                $"  {JSAppInteractionObj}.invokeApp(message);" +
                "};" +
                $"{WebPkiObjCommandHandler}.loaded = true;" +
                "console.log('App handler script injected android');";

        /// <summary>
        /// iOS version: forwards messages through the WebKit message handler named like
        /// InvokeAppScriptFunctionName.
        /// </summary>
        private static readonly string iOSAppInteractionScript = $"if (typeof {WebPkiObjCommandHandler} === 'undefined') " +
            "{ " + $" {WebPkiObjCommandHandler} = {{}};" +
            "}" +
            $"{WebPkiObjCommandHandler}.processRequest = function(message) " +
            "{" +
            $"  window.webkit.messageHandlers.invokeApp.postMessage(message);" +
            "};" +
            $"{WebPkiObjCommandHandler}.loaded = true;" +
            "console.log('App handler script injected ios');";


        /// <summary>
        /// Serializes a command result into a processResponse call for the page.
        /// </summary>
        internal static string CreateResponseScript(CommandResult result) {
            var isAndroid = DeviceInfo.Platform == DevicePlatform.Android;

            var json = result.ToJson();
            // On Android the script gets the "javascript:" scheme so it can be loaded as a URL in
            // the web view.
            return (isAndroid ? "javascript:" : string.Empty) +
                $"{WebPkiObjCommandHandler}.processResponse({json});";
        }

        /// <summary>
        /// Name of the JavaScript interface object on Android; a property, so it is valid during
        /// static initialization.
        /// </summary>
        internal static string JSAppInteractionObj {
            get {
                return "melsanoWebPkiXamJsObj";
            }
        }
    }

    /// <summary>
    /// Common return type of every command; ExecuteAsync awaits Task&lt;ResultWrapper&gt; and
    /// unwraps Result.
    /// </summary>
    public class ResultWrapper {

        public object Result { get; set; }

        public static ResultWrapper Create(object result) {
            return new ResultWrapper { Result = result };
        }
        /// <summary>
        /// For commands that finish synchronously; async commands return Create and let the async
        /// method wrap it in a task.
        /// </summary>
        public static Task<ResultWrapper> CreateTaskResult(object result) {
            return Task.FromResult(new ResultWrapper { Result = result });
        }
    }
}
