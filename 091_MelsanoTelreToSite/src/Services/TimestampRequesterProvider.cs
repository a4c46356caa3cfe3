/*
 * Obtains RFC 3161 timestamps for a tier by trying its providers in priority order, with retries,
 * and records every attempt. Get and GetWithStore wrap the tier in a requester whose calls all
 * reach the tier-level getTimestampAsync. That method checks the subscription and transaction
 * limit, normalises the input to a TSP request and digest, and loops over providers and retry
 * passes. For each provider, the provider-level getTimestampAsync sends the request over HTTP or a
 * length-framed signed socket exchange and logs a call event. Once the loop ends, the outcome is
 * persisted with optional message blobs, and success is charged as a transaction.
 */
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Configuration;
using Melsano.Spa.Engine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services {
    public class TimestampRequesterProvider {
        private TimestampManager _timestampManager;
        private IOptions<TimestampOptions> _options;
        private IOptions<Spa.Engine.Configuration.GeneralConfig> _generalConfigOptions;
        private IHttpClientFactory _httpClientFactory;
        private ILogger<TimestampRequesterProvider> _logger;
        private IServiceProvider _serviceProvider;
        private BlobStorage _blobStorage;
        private ResourceDisposer _resourceDisposer;
        private RequestContext _requestContext;
        private TransactionLimitingService _transactionLimitingService;
        private TransactionService _transactionService;
        /// <summary>
        /// Supplies the ordered provider list for a tier when no provider is forced.
        /// </summary>
        private TimestampProviderSelector _providerSelector;

        public TimestampRequesterProvider(
            TimestampManager timestampManager,
            IOptions<TimestampOptions> options,
            IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
            IHttpClientFactory httpClientFactory,
            ILogger<TimestampRequesterProvider> logger,
            IServiceProvider serviceProvider,
            BlobStorage blobStorage,
            ResourceDisposer resourceDisposer,
            RequestContext requestContext,
            TransactionLimitingService transactionLimitingService,
            TransactionService transactionService,
            TimestampProviderSelector providerSelector) {
            _timestampManager = timestampManager;
            _options = options;
            _generalConfigOptions = generalConfig;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _serviceProvider = serviceProvider;
            _blobStorage = blobStorage;
            _resourceDisposer = resourceDisposer;
            _requestContext = requestContext;
            _transactionLimitingService = transactionLimitingService;
            _transactionService = transactionService;
            _providerSelector = providerSelector;
        }

        /// <summary>
        /// Returns a new lightweight requester bound to this provider and tier; no request is made
        /// until it is called.
        /// </summary>
        public IAdvancedTimestampRequester Get(TimestampTier tier) {
            return new TierTimestampRequester(this, tier);
        }

        /// <summary>
        /// The store variant wraps the same requester and keeps the last timestamp it returned, for
        /// callers that need it after the call.
        /// </summary>
        public IAdvancedTimestampRequesterStore GetWithStore(TimestampTier tier) {
            return new TierTimestampRequesterStore(new TierTimestampRequester(this, tier));
        }

        class TierTimestampRequester : IAdvancedTimestampRequester {
            TimestampRequesterProvider _provider;
            TimestampTier _tier;

            public TierTimestampRequester(TimestampRequesterProvider provider, TimestampTier tier) {
                _provider = provider;
                _tier = tier;
            }

            public CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest) {
                // The async path runs on a thread-pool task and is blocked on, so its
                // continuations do not need the caller's synchronization context;
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException.
                var timestampTask = Task.Run(() => GetTimestampAsync(new TimestampParameters(digest, null)));
                var timestampResult = timestampTask.GetAwaiter().GetResult();
                return timestampResult.Timestamp;
            }

            public Task<TimestampResult> GetTimestampAsync(TimestampParameters parameters, TimestampProvider forceProvider = null) {
                return _provider.getTimestampAsync(_tier, parameters, forceProvider);
            }
        }

        class TierTimestampRequesterStore : IAdvancedTimestampRequesterStore {
            TierTimestampRequester _requester;

            public TierTimestampRequesterStore(TierTimestampRequester requester) {
                _requester = requester;
            }

            public CadesTimestamp Timestamp { get; private set; }

            public CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest) {
                var ret = _requester.GetTimestamp(digest);
                // Timestamp is only updated after a successful call; if the requester throws, the
                // previous value is kept.
                Timestamp = ret;
                return ret;
            }

            public async Task<TimestampResult> GetTimestampAsync(TimestampParameters parameters, TimestampProvider forceProvider = null) {
                var ret = await _requester.GetTimestampAsync(parameters, forceProvider);
                Timestamp = ret.Timestamp;
                return ret;
            }
        }

        async Task<TimestampResult> getTimestampAsync(TimestampTier tier, TimestampParameters parameters, TimestampProvider forceProvider) {
            // Both guards run before any decoding or provider calls, so a rejected subscription or
            // reached limit costs no network traffic and records no event.
            _requestContext.EnsureSubscriptionSpecified();
            await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.TimestampPurchase);

            // EntitiesRepository is resolved from a scope created per request and disposed when
            // the method returns.
            using var scope = _serviceProvider.CreateScope();
            var entitiesRepository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();

            // decode the message imprint and the nonce; either parameters.Request or parameters.Digest must be provided
            byte[] tspRequest;
            DigestAlgorithmAndValue digest;
            byte[] nonce;
            string tsaPolicyId;
            if (parameters.Request != null) {
                tspRequest = parameters.Request;
                try {
                    // When a full TSP request is given, its nonce and policy are forwarded to
                    // providers; when only a digest is given, a request is encoded locally for
                    // blob storage and no nonce or policy is passed on.
                    digest = Rfc3161Encoding.DecodeRequest(tspRequest, out nonce, out tsaPolicyId);
                }
                catch (Exception ex) {
                    throw new ApiException(ErrorCodesV2.TimestampTspBadRequest, "The request could not be decoded", ex);
                }
            }
            else if (parameters.Digest != null) {
                tspRequest = Rfc3161Encoding.EncodeRequest(parameters.Digest);
                digest = parameters.Digest;
                nonce = null;
                tsaPolicyId = null;
            }
            else {
                // Request takes precedence when both are set; only when neither is set is the call
                // rejected.
                throw new ArgumentNullException(nameof(parameters), $"Either {nameof(parameters.Digest)} or {nameof(parameters.Request)} must be provided");
            }

            try {
                // make sure the digest value has the length expected for its algorithm
                digest.CheckValueLength();
            }
            catch (Exception ex) {
                throw new ApiException(ErrorCodesV2.TimestampTspBadRequest, "Bad timestamp request: invalid digest length", ex);
            }

            // create a timestamp request event
            var requestEvent = new TimestampRequest() {
                Id = entitiesRepository.CreateId(),
                SubscriptionId = _requestContext.RequestSubscription!.Value.DbSubscriptionId,
                Date = DateTimeOffset.Now,
                DigestAlgorithmAndValue = digest,
                TierId = tier.Id,
                ProviderCalls = new List<TimestampProviderCall>()
            };

            var sw = Stopwatch.StartNew();

            // tryCount counts retry passes, while callIndex counts individual provider calls
            // across all passes, so each call event of one request gets a distinct index.
            int tryCount = 0;
            var exceptions = new List<Exception>();
            // A forced provider replaces the tier's list entirely, so only that provider is tried
            // on each pass.
            var providers = forceProvider == null ? _providerSelector.GetProviders(tier) : new List<TimestampProvider> { forceProvider };
            CadesTimestamp timestamp = null;
            byte callIndex = 0;
            // The do/while guarantees at least one pass. With MaxTryCount 3, passes run with
            // tryCount 0, 1 and 2; with MaxTryCount 0 or 1, the condition ++tryCount < max fails
            // after the first pass.
            do {
                // try to get a timestamp from each one of the providers (in order of priority) until one succeeds
                foreach (var provider in providers) {
                    try {
                        timestamp = await getTimestampAsync(
                            provider: provider,
                            digest: digest,
                            nonce: nonce,
                            tsaPolicyId: tsaPolicyId,
                            request: requestEvent,
                            providerForced: forceProvider != null,
                            callIndex: callIndex++
                        );
                        // This break only leaves the provider loop; the non-null timestamp then
                        // ends the retry loop through its condition.
                        break;
                    }
                    catch (Exception ex) {
                        // Failures from every provider on every pass are kept, so they can be
                        // reported together whether or not a later call succeeds.
                        exceptions.Add(ex);
                    }
                }
                if (timestamp == null) {
                    // if none succeeded, we will ocasionally retry
                    _logger.LogInformation($"Retrying timestamp request in {_options.Value.RetryDelay} ({tryCount})");
                    // Reached only when no provider succeeded in this pass; the delay comes before
                    // the loop condition is checked.
                    await Task.Delay(_options.Value.RetryDelay);
                }
            } while (timestamp == null && ++tryCount < _options.Value.MaxTryCount);

            requestEvent.Duration = sw.Elapsed;
            requestEvent.Success = timestamp != null;
            // The response is encoded only on success, so tspResponse is null for failed requests.
            var tspResponse = requestEvent.Success ? Rfc3161Encoding.EncodeResponse(timestamp.EncodedValue) : null;

            var transactionBlobs = new List<string>();

            try {
                if (requestEvent.Success && _options.Value.StoreMessages) {
                    // BlobDateTag is the request date in the configured default time zone
                    // formatted as a 17-digit number, for example 2024-03-05 14:07:09.123 becoming
                    // 20240305140709123; it is set before either blob is written.
                    requestEvent.BlobDateTag = long.Parse(requestEvent.Date.ConvertToDefaultTimeZone(_generalConfigOptions).ToString("yyyyMMddHHmmssfff"));
                    await _blobStorage.PutAsync(BlobStorageFolders.TspMessages, requestEvent.RequestBlobName, tspRequest);
                    transactionBlobs.Add(requestEvent.RequestBlobName);
                    await _blobStorage.PutAsync(BlobStorageFolders.TspMessages, requestEvent.ResponseBlobName, tspResponse);
                    transactionBlobs.Add(requestEvent.ResponseBlobName);
                }
                // The request event and its provider calls are saved on failure as well, before
                // the TimestampException below, so failed requests are recorded too.
                entitiesRepository.AddEntity(requestEvent);
                await entitiesRepository.SaveChangesAsync();
            }
            catch {
                // If a blob write or the database save throws, the blobs already written for this
                // request are deleted and the original exception propagates.
                transactionBlobs.ForEach(b => _resourceDisposer.DeleteBlob(BlobStorageFolders.TspMessages, b));
                throw;
            }

            // Two or more collected failures become an AggregateException, one is used as is, and
            // none gives null.
            var ex2 = exceptions.Count > 1 ? new AggregateException(exceptions) : exceptions.FirstOrDefault();
            if (timestamp == null) {
                throw new TimestampException("Could not get timestamp", ex2);
            }
            else {
                // if timestamp was obtained but exceptions where generated, log them
                if (ex2 != null) {
                    _logger.LogWarning(ex2, "One or more exceptions occurred while fulfilling a timestamp request, but eventually the request was fulfilled");
                }
            }

            if (!_requestContext.RequestSubscription!.Value.IsRoot) {
                // Only reached on success, since failure throws above; root subscriptions are not
                // charged for timestamps.
                _transactionService.RegisterTimestamp(tier, digest);
            }
            return new TimestampResult(timestamp, tspResponse);
        }

        /// <summary>
        /// Performs one provider attempt and always appends a TimestampProviderCall to the parent
        /// request, whether the attempt succeeds or fails. The error is rethrown only after the
        /// event is recorded.
        /// </summary>
        async Task<CadesTimestamp> getTimestampAsync(TimestampProvider provider, DigestAlgorithmAndValue digest, byte[] nonce, string tsaPolicyId, TimestampRequest request, bool providerForced, byte callIndex) {
            // create an event to save general info about this request to the given provider
            var requestEvent = new TimestampProviderCall() {
                RequestId = request.Id,
                Index = callIndex,
                Date = DateTimeOffset.Now,
                ProviderId = provider.Id,
            };
            // Provider options decide the protocol, URL, default policy, certificate and whether
            // raw responses are stored.
            var providerOptions = _timestampManager.GetRequiredProviderOptions(provider);

            CadesTimestamp timestamp = null;
            Exception exception = null;

            var sw = Stopwatch.StartNew();
            try {
                TimestampRequestResult requestResult;
                try {
                    requestResult = providerOptions.Protocol switch {
                        TimestampingProtocols.Tsp => await sendHttpRequestAsync(digest, providerOptions, nonce, tsaPolicyId),
                        TimestampingProtocols.SerproSocket => await sendSerproSocketRequestAsync(digest, providerOptions, nonce, tsaPolicyId),
                        _ => throw new NotSupportedException()
                    };
                }
                finally {
                    // Stopping in finally makes Duration cover only the network exchange,
                    // including when the send itself throws.
                    sw.Stop();
                }

                // Stays null for the socket protocol, whose result never sets a status code.
                requestEvent.HttpStatusCode = requestResult.HttpStatusCode;
                if (providerForced || providerOptions.StoreRawResponses) {
                    // The raw response is stored before the HTTP error is thrown, so error bodies
                    // from failed calls are kept. The provider call's Id is used as the blob name.
                    await _blobStorage.PutAsync(BlobStorageFolders.TimestampProviderResponses, requestEvent.Id, requestResult.RawResponse);
                    requestEvent.RawResponseStored = true;
                }
                if (requestResult.Exception != null) {
                    // a problem was found in the HTTP request, but the TSP response might contain an error message, so we throw after saving the response blob
                    throw requestResult.Exception;
                }

                timestamp = Rfc3161Encoding.DecodeResponse(requestResult.RawResponse);
                // Rejects a response whose message imprint does not equal the requested digest.
                if (!timestamp.TstInfo.MessageImprint.Equals(digest)) {
                    // the TSP response doesn't match the request - abort
                    throw new Exception($"A timestamp was requested for digest {digest.Algorithm} {digest.Value.ConvertToHexString()} but " +
                        $"the returned timestamp was for digest {timestamp.TstInfo.MessageImprint.Algorithm} {timestamp.TstInfo.MessageImprint.Value.ConvertToHexString()}");
                }
                requestEvent.Success = true;
            }
            catch (Exception ex) {
                // Exception text is cropped to 1024 characters; TSP status details are extracted
                // only when decoding produced a TimestampRequestException.
                requestEvent.Exception = ex.ToString().Crop(1024);
                if (ex is TimestampRequestException tspEx) {
                    requestEvent.TspFailure = tspEx.FailureInfo;
                    requestEvent.TspStatusCode = tspEx.Status;
                    requestEvent.TspStatusString = tspEx.StatusStrings != null ? string.Join("\n", tspEx.StatusStrings).Crop(1024) : null;
                }
                exception = ex;
            }
            requestEvent.Duration = sw.Elapsed;
            // store events to the main request
            request.ProviderCalls.Add(requestEvent);

            if (exception != null) {
                throw exception;
            }

            return timestamp;
        }

        /// <summary>
        /// Carries the provider's raw bytes, the optional HTTP status and a deferred error, letting
        /// the caller store the response before failing.
        /// </summary>
        class TimestampRequestResult {
            public byte[] RawResponse { get; set; }
            public HttpStatusCode? HttpStatusCode { get; set; }
            public Exception Exception { get; set; }
        }

        async Task<TimestampRequestResult> sendHttpRequestAsync(DigestAlgorithmAndValue digest, TimestampProviderOptions providerOptions, byte[] nonce, string tsaPolicyId) {
            var httpClient = _timestampManager.GetHttpClient(_httpClientFactory, providerOptions);

            // format the request as per RFC 3161
            var requestContent = Rfc3161Encoding.EncodeRequest(
                digest: digest,
                nonce: nonce,
                tsaPolicyId: !string.IsNullOrEmpty(tsaPolicyId) ? tsaPolicyId : providerOptions.DefaultPolicy);

            // submit the request
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, providerOptions.Url);
            httpRequest.Content = new ByteArrayContent(requestContent);
            httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");

            var requestResult = new TimestampRequestResult();
            var httpResponse = await httpClient.SendAsync(httpRequest);
            requestResult.HttpStatusCode = httpResponse.StatusCode;
            // The body is read before the status check so a non-success response still has its raw
            // bytes recorded; the status error is returned rather than thrown.
            requestResult.RawResponse = await httpResponse.Content.ReadAsByteArrayAsync();
            try {
                httpResponse.EnsureSuccessStatusCode();
            }
            catch (Exception ex) {
                requestResult.Exception = ex;
            }
            return requestResult;
        }

        /// <summary>
        /// A fixed DER-encoded integer nonce, used for socket requests when the caller supplied no
        /// nonce.
        /// </summary>
        static readonly byte[] serproNonce = Asn1Util.DerEncodeInteger(new BigInteger(100));

        /// <summary>
        /// Builds a TSP request, wraps it in a CAdES signature made with a certificate from the
        /// Windows store, then sends it over TCP. Each message is framed with a 4-byte big-endian
        /// length and a 1-byte type. The framed response content is returned as the raw response.
        /// </summary>
        static async Task<TimestampRequestResult> sendSerproSocketRequestAsync(DigestAlgorithmAndValue digest, TimestampProviderOptions providerOptions, byte[] nonce, string tsaPolicyId) {
            var tspRequest = Rfc3161Encoding.EncodeRequest(
                digest: digest,
                nonce: nonce ?? serproNonce,
                tsaPolicyId: !string.IsNullOrEmpty(tsaPolicyId) ? tsaPolicyId : providerOptions.DefaultPolicy);

            var cert = TimestampManager.GetStoreCertificate(providerOptions.CertificateThumbprint, providerOptions.CertificateStore ?? StoreLocation.CurrentUser);
            // Uses the certificate's RSA private key when present, and otherwise its ECDSA key.
            var client = new PKCertificateWithKey(PKCertificate.Decode(cert.RawData), PrivateKey.GetInstance((System.Security.Cryptography.AsymmetricAlgorithm)cert.GetRSAPrivateKey() ?? cert.GetECDsaPrivateKey()));

            var signer = new CadesSigner();
            signer.SetSigningCertificate(client);
            signer.SetDataToSign(tspRequest);
            signer.SetPolicy(getPolicy());
            // Signing uses a configurator that turns off issuer, issuer signature, revocation and
            // root trust checks on the signing certificate.
            signer.SetCertificateValidationConfigurator(offlineConfigurator);

            signer.ComputeSignature();
            var signature = signer.GetSignature();

            var message = encodeMessage(signature);
            using var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            // A reply is awaited as long as the Tsp providers' HTTP clients wait (HttpClient's default
            // 100 seconds); a provider that stays silent then fails and the next one is tried.
            socket.ReceiveTimeout = 100_000;
            // SerproSocket socket only supports unencrypted connection
            await socket.ConnectAsync(providerOptions.Url, 318);
            // Connection and send are async, but the response is read with blocking Receive calls
            // on the current thread.
            await socket.SendAsync(message, SocketFlags.None);
            var response = readResponse(socket);
            return new TimestampRequestResult { RawResponse = response };
        }

        static byte[] encodeMessage(byte[] content) {
            using var stream = new MemoryStream();
            // The first 4 bytes contains the length of the remaining message
            var headerBytes = BitConverter.GetBytes(content.Length + 1);
            // BitConverter follows machine byte order, so on a little-endian machine the reversal
            // yields the big-endian header.
            Array.Reverse(headerBytes);
            stream.Write(headerBytes, 0, headerBytes.Length);
            // The next byte indicates the message type, in this case 0 means it's a request 
            stream.WriteByte(0);
            // The rest of the message contains the content
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        static byte[] readResponse(Socket socket) {
            var headerBytes = read(socket, 4);
            // Reverses the big-endian header back to machine order, the inverse of encodeMessage.
            Array.Reverse(headerBytes);
            var contentLength = BitConverter.ToInt32(headerBytes, 0);
            // Removes the type byte from the count. A header of 0 gives -1 and is rejected, while
            // 00 00 01 2D gives 300 content bytes.
            contentLength--;
            if (contentLength < 0) {
                throw new Exception("Socket response has an invalid length");
            }

            // read the response type, which is not interestest in this context
            read(socket, 1);

            // The returned bytes hold only the content, without header or type byte.
            return readContent(socket, contentLength);
        }

        static byte[] readContent(Socket socket, int contentLength) {
            // the content is read in chunks, so that memory is only used as data actually arrives
            using var stream = new MemoryStream();
            while (stream.Length < contentLength) {
                // Each read asks for the smaller of the remaining length and 81920 bytes; 200000
                // bytes arrive as 81920, 81920 and 36160.
                var chunk = read(socket, (int)Math.Min(contentLength - stream.Length, 81920));
                stream.Write(chunk, 0, chunk.Length);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Blocks until exactly readSize bytes are received, since one Receive call may return
        /// fewer bytes than requested.
        /// </summary>
        static byte[] read(Socket socket, int readSize) {
            byte[] buffer = new byte[readSize];
            var totalRead = 0;
            var maxReadCount = 100;
            var readCount = 0;
            while (totalRead < readSize) {
                var remanining = buffer.Length - totalRead;
                var read = socket.Receive(buffer, totalRead, remanining, SocketFlags.None);
                // Receive returns 0 when the peer has closed the connection. Zero-byte reads are
                // counted and never reset, so the 101st one aborts the read instead of looping
                // forever.
                if (read == 0 && ++readCount > maxReadCount) {
                    throw new Exception("Socket is not receiving content");
                }
                totalRead += read;
            }
            return buffer;
        }

        /// <summary>
        /// Applied to the signing certificate during CadesSigner.ComputeSignature, so the signature
        /// can be made without issuer, revocation or root trust checks.
        /// </summary>
        static void offlineConfigurator(CertificateValidationOptions options) {
            options.QuickValidation = true;
            options.ValidateIssuer = false;
            options.ValidateIssuerSignature = false;
            options.ValidateRevocationStatus = false;
            options.ValidateRootTrust = false;
        }

        static CadesPolicySpec getPolicy() {
            // Starts from a CAdES-BES policy and changes it to embed the whole certificate chain,
            // no CRLs, no signing time and no signing-certificate attribute.
            var policy = CadesPolicySpec.GetCadesBes(null);
            policy.AttributeGeneration.IncludeCertificatesInSignedData = InclusionLevel.WholeChain;
            policy.AttributeGeneration.IncludeCrlsInSignedData = false;
            policy.AttributeGeneration.IncludeSigningTime = false;
            policy.AttributeGeneration.IncludeSigningCertificateAttribute = false;
            return policy;
        }
    }
}
