/*
 * Collects the helpers the PKI code shares: Brasília day bounds, enum messages, the temp and cache
 * folder layout, certificate lookup, PEM/Base64/BER detection and decoding, byte-array search and
 * hashing, and HTTP downloads with a timeout. The only process-wide state is a set of flags that
 * make ListenForAppExit and ConfigureCsps register their hooks once. LocateCertificate searches
 * the given store, the online store and LAPP, first by key identifier and then by subject name,
 * and returns the first certificate the predicate accepts. Downloads go from DownloadData to
 * downloadData, which uses HttpClient for HTTP(S) and a thread-based WebClient path for other
 * schemes; any failure leaves as a PkiWebException. The cache path properties expect
 * PrepareTempPath to have created their folders under the same base path.
 */
using BC = Org.BouncyCastle;
using Melsano.Pki.Lapp;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Pki
{
    internal static class InternalUtil
    {
        /// <summary>
        /// Guards the check-and-register step in ListenForAppExit so the exit handlers are attached
        /// at most once, even when several threads call it.
        /// </summary>
        static object eventsLock = new object();
        static bool eventsListened = false;
        /// <summary>
        /// Set once ConfigureCsps has registered the signature descriptions, so later calls return
        /// at once.
        /// </summary>
        static bool cspsConfigured = false;

        public static Encoding GetEncoding(int codePage)
        {
            return Encoding.GetEncoding(codePage);
        }

        /// <summary>
        /// Tries two time zone identifiers in order and returns the first one the system resolves.
        /// If both lookups throw, a single exception replaces them, so callers never get null.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneBrasilia()
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(t.A(1625923118));
            }
            catch { }

            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(t.A(1625923091));
            }
            catch { }

            throw new Exception(t.A(1625923179));
        }

        /// <summary>
        /// Returns midnight at the start of the given day with the Brasília UTC offset for that
        /// instant. Invalid year, month or day values make the DateTime constructor throw.
        /// </summary>
        public static DateTimeOffset GetBrasilia0H(int year, int month, int day)
        {
            var d = new DateTime(year, month, day);
            var offset = GetTimeZoneBrasilia().GetUtcOffset(d);
            return new DateTimeOffset(d, offset);
        }

        /// <summary>
        /// Returns the midnight that ends the given day, which is midnight of the next day. AddDays
        /// handles month and year rollover, so the last day of a month yields the first of the
        /// next. Together with GetBrasilia0H it bounds one whole day, and because the offset is
        /// looked up for the later instant it can differ from the start's offset.
        /// </summary>
        public static DateTimeOffset GetBrasilia24H(int year, int month, int day)
        {
            var d = new DateTime(year, month, day).AddDays(1);
            var offset = GetTimeZoneBrasilia().GetUtcOffset(d);
            return new DateTimeOffset(d, offset);
        }

        /// <summary>
        /// Reads the MessageAttribute from the enum member's field and returns its text, or an
        /// empty string when the member has none. A value with no matching named field, such as an
        /// undefined number, makes GetField return null and the call throws.
        /// </summary>
        public static string GetMessage(this Enum val)
        {
            var attributes =
                val.GetType().GetField(val.ToString()).GetCustomAttributes(
                    typeof(MessageAttribute), false);
            if (attributes.Count() > 0)
            {
                return ((MessageAttribute)attributes.First()).Message;
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike TryDecodeAsn1, this lets the parser's exception reach the caller when the input
        /// is malformed.
        /// </summary>
        public static BC.Asn1.Asn1Object ToAsn1Object(this byte[] self)
        {
            return BC.Asn1.Asn1Object.FromByteArray(self);
        }

        /// <summary>
        /// Builds a new list on every call, so a caller can modify its copy without affecting
        /// others.
        /// </summary>
        public static List<RevocationReasons> GetAllRevocationReasons()
        {
            return new[]
            {
                RevocationReasons.KeyCompromise,
                RevocationReasons.CACompromise,
                RevocationReasons.AffiliationChanged,
                RevocationReasons.Superseded,
                RevocationReasons.CessationOfOperation,
                RevocationReasons.CertificateHold,
                RevocationReasons.PrivilegeWithdrawn,
                RevocationReasons.AACompromise
            }.ToList();
        }

        /// <summary>
        /// Combines path and newFolder and creates the folder when it is missing. Any failure,
        /// including a null path, is logged and returned as null instead of an exception.
        /// </summary>
        static string createIfNotExists(string path, string newFolder)
        {
            string newFolderPath = string.Empty;

            try
            {
                newFolderPath = Path.Combine(path, newFolder);
                if (!Directory.Exists(newFolderPath))
                {
                    Directory.CreateDirectory(newFolderPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, t.A(1625923155), newFolderPath);
                return null;
            }

            return newFolderPath;
        }

        /// <summary>
        /// Creates the application folder under basePath and three cache subfolders inside it. If
        /// the first step fails, appData is null, each later call fails inside createIfNotExists
        /// and is only logged, so folder errors never escape this method.
        /// </summary>
        public static void PrepareTempPath(string basePath)
        {
            var appData = createIfNotExists(basePath, t.A(1625923515));
            createIfNotExists(appData, t.A(1625923467));
            createIfNotExists(appData, t.A(1625923482));
            createIfNotExists(appData, t.A(1625923570));
        }

        /// <summary>
        /// Recomputed on every access from PkiConfig.TempPath, using the same folder names as
        /// PrepareTempPath. The folders exist only if PrepareTempPath was run with that same base
        /// path.
        /// </summary>
        public static string AppDataPath => Path.Combine(PkiConfig.TempPath, t.A(1625923515));

        public static string CertificatesCachePath => Path.Combine(AppDataPath, t.A(1625923482));

        public static string TslCachePath => Path.Combine(AppDataPath, t.A(1625923570));

        public static string CRLCachePath => Path.Combine(AppDataPath, t.A(1625923467));


        /// <summary>
        /// Locates a certificate in local stores (CAPI, Java KeyStore, etc) or online, by subject name or key identifier.
        /// </summary>
        /// <param name="store">The local certificate store to search locally for the certificate.</param>
        /// <param name="subjectName">The Name of the certificate being sought.</param>
        /// <param name="keyIdentifier">The 20-byte SKI of the certificate being sought, or null for not checking SKI.</param>
        /// <param name="aia">The AuthorityInformationAccess extension of the certificate, needed for searching by SKI.</param>
        /// <param name="predicate">The predicate used to match a certificate</param>
        /// <returns>The certificate if found, or null if not.</returns>
        public static PKCertificate LocateCertificate(
            this ICertificateStore store,
            Name subjectName,
            byte[] keyIdentifier,
            AuthorityInformationAccess aia,
            Func<PKCertificate, bool> predicate)
        {
            // The store is first passed through CoreCertificateStore.GetCoreOrLinkedWithCore, and
            // every local lookup below uses the store it returns.
            store = CoreCertificateStore.GetCoreOrLinkedWithCore(store);

            PKCertificate certificate;

            List<PKCertificate> list;

            // The key-identifier lookups run only when an SKI is given; otherwise the search
            // starts at the subject-name steps.
            if (keyIdentifier != null)
            {
                // Step 0: Search the given store

                certificate = store.GetCertificate(keyIdentifier);

                // Each lookup result goes to the predicate without a null check, so the predicate
                // must handle a null argument if a lookup can come back empty.
                if (predicate(certificate)) return certificate;

                // Step 1: Try to obtain the certificate from the Internet

                certificate = OnlineCertificateStore.Instance.GetByKeyIdentifier(keyIdentifier, aia);

                if (predicate(certificate)) return certificate;

                // Step 3: Try to search for an authority in LAPP's store

                certificate = LappClient.Instance.GetCertificate(keyIdentifier);

                if (predicate(certificate)) return certificate;
            }

            // Step 4: Try to obtain from GetCertificates

            list = store.GetCertificates(subjectName);

            // A null list from any source counts as no match rather than an error; within a list,
            // the first certificate in list order that the predicate accepts wins.
            if (list != null)
            {
                PKCertificate _certificate = list.Find(c => predicate(c));
                if (_certificate != null) return _certificate;
            }

            // Step 5: Try to obtain the certificates from the Internet

            list = OnlineCertificateStore.Instance.GetBySubjectName(subjectName, aia);

            if (list != null)
            {
                var _certificate = list.Find(c => predicate(c));
                if (_certificate != null) return _certificate;
            }

            // Step 6: Try to search for an authority in LAPP's store

            list = LappClient.Instance.GetCertificates(subjectName);

            if (list != null)
            {
                var _certificate = list.Find(c => predicate(c));
                if (_certificate != null) return _certificate;
            }

            // Reached only after all six lookups have failed to produce an accepted certificate.
            return null;
        }

        /// <summary>
        /// Copies from the stream's current position to its end and leaves the stream open, so the
        /// caller still owns it.
        /// </summary>
        public static byte[] ReadStreamToEnd(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static bool ByteArraySequenceEqual(byte[] first, byte[] second)
        {
            return K.ByteArraySequenceEqual(first, second);
        }

        /// <summary>
        /// Must and Should both count as required; every other level returns false.
        /// </summary>
        public static bool IsRequired(this ValidationRequirementLevels self)
        {
            return self == ValidationRequirementLevels.Must || self == ValidationRequirementLevels.Should;
        }

        /// <summary>
        /// MustNot and ShouldNot both count as forbidden; every other level returns false.
        /// </summary>
        public static bool IsForbidden(this ValidationRequirementLevels self)
        {
            return self == ValidationRequirementLevels.MustNot || self == ValidationRequirementLevels.ShouldNot;
        }

        /// <summary>
        /// Writes a fixed prefix, then each byte formatted with a fixed format string, joined with
        /// no separator. An empty array gives only the prefix.
        /// </summary>
        public static string ToHexString(this byte[] self)
        {
            return t.A(1625923581) + string.Join(string.Empty, self.Select(s => s.ToString(t.A(1625923302))));
        }

        /// <summary>
        /// True when both the begin and end markers occur anywhere in the text; their order and
        /// pairing are not checked.
        /// </summary>
        public static bool IsPem(string content)
        {
            return content.Contains(t.A(1625923530)) && content.Contains(t.A(1625923547));
        }

        /// <summary>
        /// Searches for the begin marker from the start of the buffer and for the end marker from
        /// its end. IndexOf rejects start index 0 on an empty array, so empty content throws
        /// instead of returning false.
        /// </summary>
        public static bool IsPem(byte[] content)
        {
            var beginHeader = Encoding.ASCII.GetBytes(t.A(1625923530));
            var endMarker = Encoding.ASCII.GetBytes(t.A(1625923547));

            return IndexOf(content, 0, beginHeader) >= 0 && IndexOf(content, 0, endMarker, true) >= 0;
        }

        /// <summary>
        /// A null input returns false without logging. A parse failure is logged with the source
        /// URI and also returns false, leaving crl null.
        /// </summary>
        internal static bool TryDecodeCrl(byte[] bytes, Uri uri, out Crl crl)
        {
            crl = null;
            if (bytes == null)
                return false;

            try
            {
                crl = Crl.Decode(bytes);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, t.A(1625923370) + uri.AbsoluteUri);
            }
            return false;
        }

        public static bool TryDecodeBase64(string s, out byte[] bytes)
        {
            bytes = null;
            // Removes the characters matched by the pattern before the length check and decoding.
            var sFixed = Regex.Replace(s, t.A(1625923346), string.Empty);

            // Padded Base64 always comes in groups of four characters, so any other length is
            // rejected without decoding. For example, "QUJD" (4 characters) passes and decodes to
            // 3 bytes, while "QUJ" is rejected here.
            if (sFixed.Length % 4 != 0)
                return false;

            try
            {
                // Characters outside the alphabet or misplaced padding make Convert throw; that
                // becomes a false return with bytes left null.
                bytes = Convert.FromBase64String(sFixed);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the length check passes and Convert.FromBase64String accepts the
        /// string.
        /// </summary>
        public static bool IsBase64(string s)
        {
            var sFixed = Regex.Replace(s, t.A(1625923357), string.Empty);

            if (sFixed.Length % 4 != 0)
                return false;

            try
            {
               Convert.FromBase64String(s);
               return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Every byte must appear in one of the two allowed byte sets. An empty array returns true
        /// because All holds for an empty sequence. Each byte is checked by a linear scan of both
        /// sets.
        /// </summary>
        public static bool IsBase64Ascii(byte[] bytes)
        {
            var validBytes1 = Encoding.ASCII.GetBytes(t.A(1625923435));
            var validBytes2 = Encoding.ASCII.GetBytes(t.A(1625921715));

            return bytes.All(b => validBytes1.Contains(b) || validBytes2.Contains(b));
        }

        /// <summary>
        /// Any exception from the parser, including the one for null input, gives false with
        /// asn1Object left null.
        /// </summary>
        public static bool TryDecodeAsn1(byte[] bytes, out BC.Asn1.Asn1Object asn1Object)
        {
            asn1Object = null;

            try
            {
                asn1Object = BC.Asn1.Asn1Object.FromByteArray(bytes);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike ReadStreamToEnd, this takes ownership: the stream is always closed, even when
        /// copying fails. A MemoryStream is returned through ToArray, which yields all its content
        /// whatever its Position; other streams are copied only from their current position.
        /// </summary>
        public static byte[] StreamToBytes(Stream stream)
        {
            try
            {
                var ms = stream as MemoryStream;

                if (ms != null)
                    return ms.ToArray();

                using (ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            finally
            {
                stream.Close();
            }
        }

        #region Application termination events

        /// <summary>
        /// Flushes the log when the application domain unloads, so buffered entries are not lost.
        /// </summary>
        static void currentDomain_DomainUnload(object sender, EventArgs e)
        {
            PkiUtil.FlushLog();
        }

        /// <summary>
        /// Flushes the log when the process exits, so buffered entries are not lost.
        /// </summary>
        static void currentDomain_ProcessExit(object sender, EventArgs e)
        {
            PkiUtil.FlushLog();
        }

        /// <summary>
        /// The unlocked check skips the lock once registration is done. The second check inside the
        /// lock stops two threads that both passed the first check from attaching the handlers
        /// twice.
        /// </summary>
        public static void ListenForAppExit()
        {
            if (eventsListened) return;

            lock (eventsLock)
            {
                if (!eventsListened)
                {
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(currentDomain_ProcessExit);
                    AppDomain.CurrentDomain.DomainUnload += new EventHandler(currentDomain_DomainUnload);
                    eventsListened = true;
                }
            }
        }
        #endregion

        #region Crypto Service Providers

        /// <summary>
        /// Configures the CryptoConfig to use the Melsano PKI Service Providers.
        /// </summary>
        public static void ConfigureCsps() {
            // Registers each RSA PKCS#1 signature description type under its algorithm's XML
            // signature URI, so CryptoConfig name lookups for those URIs create these types.
            if (cspsConfigured) return;

            System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(PkiRsaPkcs1MD5SignatureDescription),
                                                                       SignatureAlgorithm.MD5WithRSA.XmlUri);
            System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(PkiRsaPkcs1Sha1SignatureDescription),
                                                                       SignatureAlgorithm.SHA1WithRSA.XmlUri);
            System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(PkiRsaPkcs1Sha256SignatureDescription),
                                                                       SignatureAlgorithm.SHA256WithRSA.XmlUri);
            System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(PkiRsaPkcs1Sha384SignatureDescription),
                                                                       SignatureAlgorithm.SHA384WithRSA.XmlUri);
            System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(PkiRsaPkcs1Sha512SignatureDescription),
                                                                       SignatureAlgorithm.SHA512WithRSA.XmlUri);
            
            cspsConfigured = true;
        }

        #endregion

        #region Web Request

        public static byte[] DownloadData(Uri uri, TimeSpan timeout, string defaulExceptionMessage, WebRequestOptions requestOptions = null)
        {
            byte[] responseBytes = null;

            // A null options object means a plain GET with no extra settings.
            if (requestOptions == null)
                requestOptions = new WebRequestOptions { Method = HttpMethods.Get }; // default HTTP method is GET

            var sw = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                responseBytes = downloadData(uri, timeout, defaulExceptionMessage, requestOptions);
            }
            catch (Exception ex)
            {
                // if the HTTPS request failed with an invalid operation error, try HTTP as a work-around (only for requests that carry no credentials)
                if (uri.Scheme == Uri.UriSchemeHttps && isExceptionCausedBy(ex, E_INVALID_OPERATION) && !carriesCredentials(requestOptions))
                {
                    // The HTTP retry happens only for an HTTPS URI, only when some exception in
                    // the chain carries E_INVALID_OPERATION, and only for a bare GET. If the retry
                    // also fails, the original exception is rethrown.
                    byte[] httpResponse;
                    if (tryDownloadAsHttp(uri, timeout, defaulExceptionMessage, requestOptions, out httpResponse))
                        responseBytes = httpResponse;
                    else
                        throw;
                }
                else
                {
                    throw;
                }
            }

            // Elapsed time is traced only on success, including a successful HTTP retry; failures
            // leave through the rethrows above.
            Logger.Trace(t.A(1625921721), uri, sw.Elapsed);

            return responseBytes;
        }

        /// <summary>
        /// HResult that isExceptionCausedBy looks for in the exception chain to decide whether to
        /// retry over HTTP.
        /// </summary>
        const int E_INVALID_OPERATION = -2146233079;

        /// <summary>
        /// Returns true for anything beyond a bare GET: credentials, a client certificate, custom
        /// headers, another method, a body, or any authorization setting. Such requests are never
        /// retried over HTTP.
        /// </summary>
        static bool carriesCredentials(WebRequestOptions requestOptions)
        {
            return requestOptions.Credentials != null
                || requestOptions.ClientCertificate != null
                || (requestOptions.CustomHeaders != null && requestOptions.CustomHeaders.Any())
                || requestOptions.Method != HttpMethods.Get
                || requestOptions.Body != null
                || !string.IsNullOrEmpty(requestOptions.AuthorizationScheme)
                || !string.IsNullOrEmpty(requestOptions.AuthorizationParameter);
        }

        /// <summary>
        /// Walks ex and its InnerException chain. This is needed because downloadData wraps the
        /// real cause inside a PkiWebException.
        /// </summary>
        static bool isExceptionCausedBy(Exception ex, int hResult)
        {
            for (Exception iex = ex; iex != null; iex = iex.InnerException)
            {
                if (iex.HResult == hResult)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// HTTP and HTTPS go through HttpClient on a pool thread; other schemes use the legacy
        /// path. On both paths any failure, including a timeout, is logged and rethrown as a
        /// PkiWebException with the caller's message.
        /// </summary>
        static byte[] downloadData(Uri uri, TimeSpan timeout, string defaulExceptionMessage, WebRequestOptions requestOptions)
        {
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return downloadDataLegacy(uri, timeout, defaulExceptionMessage, requestOptions);

            try
            {
                try
                {
                    var task = Task.Run(() => downloadDataAsync(uri, requestOptions));

                    // Wait returns false when the timeout elapses first. The TimeoutException
                    // thrown then is caught below and wrapped like any other failure.
                    if (!task.Wait(timeout))
                        throw new TimeoutException(string.Format(t.A(1625921761), timeout));

                    return task.Result;
                }
                catch (AggregateException ae)
                {
                    // A faulted task surfaces as an AggregateException. Unwrapping it keeps the
                    // real cause as the PkiWebException's inner exception, where
                    // isExceptionCausedBy can find it.
                    throw ae.InnerException;
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, t.A(1625921733), defaulExceptionMessage, uri);
                throw new PkiWebException(defaulExceptionMessage, uri, ex);
            }
        }

        static async Task<byte[]> downloadDataAsync(Uri uri, WebRequestOptions requestOptions)
        {
            // A new handler and client are built for each call, so proxy, credentials and headers
            // never carry over between requests.
            var handler = new HttpClientHandler();

            if (PkiConfig.WebProxy != null)
                handler.Proxy = PkiConfig.WebProxy;

            if (requestOptions.Credentials != null)
                handler.Credentials = requestOptions.Credentials;

            if (requestOptions.ClientCertificate != null)
                handler.ClientCertificates.Add(requestOptions.ClientCertificate);

            var client = new HttpClient(handler);

            // A given Accept value replaces any Accept headers already on the client.
            if (!string.IsNullOrEmpty(requestOptions.Accept))
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(requestOptions.Accept));
            }

            // The Authorization header is set only when both scheme and parameter are non-empty;
            // either one alone is ignored.
            if (!string.IsNullOrEmpty(requestOptions.AuthorizationScheme) && !string.IsNullOrEmpty(requestOptions.AuthorizationParameter))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(requestOptions.AuthorizationScheme, requestOptions.AuthorizationParameter);

            if (requestOptions.CustomHeaders != null)
            {
                // DefaultRequestHeaders.Add throws for headers it rejects, and downloadData then
                // wraps that failure.
                foreach (var header in requestOptions.CustomHeaders)
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
            }

            if (requestOptions.AvoidExpectContinue)
                client.DefaultRequestHeaders.ExpectContinue = false;

            HttpResponseMessage response;

            switch (requestOptions.Method)
            {
                case HttpMethods.Get:
                    response = await client.GetAsync(uri);
                    break;
                case HttpMethods.Post:
                    // POST sends Body as raw bytes, and a null Body makes ByteArrayContent throw.
                    // Content-Type is set only when one is given.
                    using (var content = new ByteArrayContent(requestOptions.Body))
                    {
                        if (!string.IsNullOrEmpty(requestOptions.ContentType))
                            content.Headers.ContentType = new MediaTypeHeaderValue(requestOptions.ContentType);
                        response = await client.PostAsync(uri, content);
                    }
                    break;
                // Only GET and POST are handled; any other method throws NotSupportedException.
                default:
                    throw new NotSupportedException();
            }

            if (!response.IsSuccessStatusCode)
            {
                // For status 422 the response body is read and logged before failing. This is best
                // effort: if reading fails, the error is ignored and null content is logged.
                if ((int)response.StatusCode == 422)
                {
                    string responseContent = null;
                    try
                    {
                        responseContent = await response.Content.ReadAsStringAsync();
                    }
                    catch { }
                    Logger.Error(t.A(1625923311) + responseContent);
                }
                // Every non-success status, 422 included, ends in an HttpRequestException carrying
                // the status code.
                throw new HttpRequestException(string.Format(t.A(1625923285), response.StatusCode));
            }

            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Runs the download on a dedicated thread and waits on an event that the thread sets in
        /// its finally block, so the waiter wakes on both success and failure. responseBytes and
        /// thrownException are shared with the thread through the closure.
        /// </summary>
        static byte[] downloadDataLegacy(Uri uri, TimeSpan timeout, string defaulExceptionMessage, WebRequestOptions requestOptions)
        {
            var waitOne = new AutoResetEvent(false);
            byte[] responseBytes = null;
            Exception thrownException = null;

            Thread thread = new Thread(delegate () {
                try
                {
                    var client = new Util.PkiWebClient(requestOptions);
                    responseBytes = client.DownloadData(uri);
                }
                catch (Exception ex)
                {
                    thrownException = ex;
                }
                finally
                {
                    waitOne.Set();
                }
            });

            thread.Start();

            // If the event is not signalled within the timeout, a TimeoutException is recorded and
            // reported instead of any result.
            if (!waitOne.WaitOne(timeout))
                thrownException = new TimeoutException(string.Format(t.A(1625921761), timeout));

            if (thrownException != null)
            {
                Logger.Warning(thrownException, t.A(1625921733), defaulExceptionMessage, uri);
                throw new PkiWebException(defaulExceptionMessage, uri, thrownException);
            }

            return responseBytes;
        }

        /// <summary>
        /// Rewrites the URI text by replacing only the first match of a fixed string, then retries
        /// through DownloadData. Any failure is swallowed and reported as false, so DownloadData
        /// rethrows its original exception.
        /// </summary>
        static bool tryDownloadAsHttp(Uri uri, TimeSpan timeout, string defaulExceptionMessage, WebRequestOptions requestOptions, out byte[] response)
        {
            response = null;
            var success = false;
            Uri uriTryHttp;

            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                var schemeRegex = new Regex(Regex.Escape(t.A(1625921598)));
                uriTryHttp = new Uri(schemeRegex.Replace(uri.OriginalString, t.A(1625921546), 1));
            }
            else
            {
                // A URI that is not HTTPS is retried unchanged.
                uriTryHttp = uri;
            }

            try
            {
                // If the rewritten URI is no longer HTTPS, this nested DownloadData call will not
                // attempt the fallback again.
                response = DownloadData(uriTryHttp, timeout, defaulExceptionMessage, requestOptions);
                success = true;
            }
            catch { }

            return success;
        }

        #endregion

        #region Object.GetHashCode() related methods

        /// <summary>
        /// Combines a sequence of 32-bit integers, usually generated from the hash codes of all attributes of an object.
        /// </summary>
        public static int CombineHashCodes(IEnumerable<int> hashCodes)
        {
            // Both accumulators start at (5381 << 16) + 5381 = 352,649,216 + 5,381 = 352,654,597.
            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;

            int i = 0;

            foreach (int hashCode in hashCodes)
            {
                // Even positions feed hash1 and odd positions feed hash2, so swapping two values
                // of different parity changes the result. Each step multiplies by 33 through
                // shift-and-add, adds the top bits shifted down and XORs in the input, wrapping on
                // overflow.
                if (i % 2 == 0)
                    hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ hashCode;
                else
                    hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ hashCode;

                ++i;
            }

            // Merges the two halves with a multiplier, wrapping on overflow. An empty sequence
            // always gives the same value, 352,654,597 + 352,654,597 × 1,566,083,941 with
            // wraparound.
            return hash1 + (hash2 * 1566083941);
        }

        /// <summary>
        /// Derives a 32-bit integer from a byte array by taking all 4-byte sequences from it.
        /// </summary>
        public static int DeriveHashCodeFromByteArray(byte[] buffer)
        {
            // Packs bytes little-endian in groups of four: {1,2,3,4,5} gives 0x04030201 and then
            // 5, with the short tail filling only the low bytes. An empty buffer gives
            // CombineHashCodes' empty-sequence value, and a null buffer throws when Length is
            // read.
            var hashCodes = new List<int>();

            // create four-byte sequential numbers to be fed in the combine hash code method
            for (int i = 0; i < buffer.Length; i += 4)
            {
                // fourPackedBytes is the 4-byte number formed by 4 consecutive bytes in buffer
                int fourPackedBytes = buffer[i];
                if (i + 1 < buffer.Length) fourPackedBytes |= buffer[i + 1] << 8;
                if (i + 2 < buffer.Length) fourPackedBytes |= buffer[i + 2] << 16;
                if (i + 3 < buffer.Length) fourPackedBytes |= buffer[i + 3] << 24;
                hashCodes.Add(fourPackedBytes);
            }

            return CombineHashCodes(hashCodes);
        }

        #endregion

        #region IndexOf on byte[]

        /// <summary>
        /// Returns the index in buffer where bytes matches, or -1. Both arrays must be non-null and
        /// startIndex must lie inside buffer, so an empty buffer always throws.
        /// </summary>
        public static int IndexOf(byte[] buffer, int startIndex, byte[] bytes, bool backwards = false)
        {
            if (buffer == null)
                throw new ArgumentNullException(t.A(1625921553));

            if (bytes == null)
                throw new ArgumentNullException(t.A(1625921564));

            if (startIndex < 0 || startIndex >= buffer.Length)
                throw new ArgumentOutOfRangeException(t.A(1625921643));

            // A needle longer than the buffer can never match.
            if (buffer.Length < bytes.Length)
                return -1;

            bool match = true;

            if (backwards)
            {
                // Going backwards, startIndex counts from the end: the first candidate is
                // buffer.Length - startIndex - bytes.Length and the scan moves toward 0, so the
                // last occurrence is found. For buffer length 10, needle length 3 and startIndex
                // 0, the candidates are 7, 6, … 0.
                for (int i = buffer.Length - startIndex - bytes.Length; i >= 0; --i)
                {
                    match = true;

                    for (int j = 0; j < bytes.Length; j++)
                    {
                        if (buffer[i + j] != bytes[j])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                        return i;
                }
            }
            else
            {
                // Tries every start from startIndex up to buffer.Length - bytes.Length; for length
                // 10 and a 3-byte needle, that is startIndex through 7. An empty needle matches at
                // once and returns startIndex here, or buffer.Length - startIndex when going
                // backwards.
                for (int i = startIndex; i <= buffer.Length - bytes.Length; i++)
                {
                    match = true;

                    for (int j = 0; j < bytes.Length; j++)
                    {
                        if (buffer[i + j] != bytes[j])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                        return i;
                }
            }

            return -1;
        }

        #endregion

        /// <summary>
        /// Merges a target context into a source context.
        /// </summary>
        public static void Merge(this ValidationContext sourceContext, ValidationContext targetContext, bool useEarliestDateReference = true)
        {
            // A null target leaves the source unchanged. Otherwise the dates are compared in UTC
            // ticks and the earlier (or later) one is kept with a zero offset, so the instant is
            // kept but its original offset is lost. The stores are linked with the source's store
            // first, but only when the target has one of that kind.
            if (targetContext == null)
                return;

            if (sourceContext == null)
            {
                sourceContext = targetContext;
                return;
            }

            // update the date reference
            if (useEarliestDateReference)
                sourceContext.DateReference = new DateTimeOffset(Math.Min(sourceContext.DateReference.UtcTicks, targetContext.DateReference.UtcTicks), TimeSpan.Zero);
            else
                sourceContext.DateReference = new DateTimeOffset(Math.Max(sourceContext.DateReference.UtcTicks, targetContext.DateReference.UtcTicks), TimeSpan.Zero);

            // merge certificate stores if needed
            if (targetContext.CertificateStore != null)
                sourceContext.CertificateStore = new LinkedCertificateStore(sourceContext.CertificateStore, targetContext.CertificateStore);

            // merge CRL stores if needed
            if (targetContext.CrlStore != null)
                sourceContext.CrlStore = new LinkedCrlStore(sourceContext.CrlStore, targetContext.CrlStore);
        }

        /// <summary>
        /// Reads the given content that may be either PEM or BER.
        /// </summary>
        /// <param name="content">The content to read.</param>
        /// <param name="pemObject">An object that represents a PEM type</param>
        /// <returns>The decoded object.</returns>
        public static BC.Asn1.Asn1Object ReadPemOrBer(byte[] content, PemObjects pemObject)
        {
            // Rejects null and empty input, then tries three readings in order: PEM, bare Base64
            // wrapping BER, and raw BER. Each failure becomes a FormatException with the parser
            // error as its inner exception.
            if (content == null)
                throw new ArgumentNullException(t.A(1625921654));

            // Rejecting empty input here also keeps IsPem's IndexOf from throwing on an empty
            // array.
            if (content.Length == 0)
                throw new FormatException(t.A(1625921661));

            // Treating the input as PEM only requires both markers to be present; the parsing
            // itself is done by PkiPemParser for the requested object type.
            if (IsPem(content))
            {
                // it is PEM
                BC.Asn1.Asn1Sequence pemObj;
                try
                {
                    using (var ms = new MemoryStream(content))
                    {
                        var pemParser = new Util.PkiPemParser(pemObject);
                        pemObj = pemParser.ReadPemObject(ms);
                    }
                }
                catch (Exception ex)
                {
                    throw new FormatException(t.A(1625921624), ex);
                }
                // A null result from the parser means no block of the requested type was found,
                // which is reported as a FormatException naming the type.
                if (pemObj == null)
                    throw new FormatException(string.Format(t.A(1625921932), pemObject));
                return pemObj;
            }
            else
            {
                // try applying base64 decoding to the bytes
                byte[] bytes;

                // Non-PEM input counts as Base64 only when every byte is in IsBase64Ascii's
                // allowed sets and decoding succeeds; otherwise the bytes are parsed directly as
                // BER.
                if (IsBase64Ascii(content) && TryDecodeBase64(Encoding.ASCII.GetString(content), out bytes))
                {
                    // it is the result of a base64 decoding
                    try
                    {
                        return BC.Asn1.Asn1Object.FromByteArray(bytes);
                    }
                    catch (Exception ex)
                    {
                        throw new FormatException(t.A(1625922033), ex);
                    }
                }
                else
                {
                    // it is BER
                    try
                    {
                        return BC.Asn1.Asn1Object.FromByteArray(content);
                    }
                    catch (Exception ex)
                    {
                        throw new FormatException(t.A(1625921832), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the header strings accepted for each object type, with the first entry of each
        /// list being the one GetPemHeader returns. A type with no case here throws
        /// NotSupportedException.
        /// </summary>
        public static IEnumerable<string> GetPossiblePemHeaders(PemObjects pemObject)
        {
            switch (pemObject)
            {
                case PemObjects.PKCertificate:
                    return new[] { t.A(1625991541), t.A(1625991941), t.A(1625921899) };
                case PemObjects.Crl:
                    return new[] { t.A(1625991844), t.A(1625963740) };
                case PemObjects.Csr:
                    return new[] { t.A(1625991927), t.A(1625991979) };
                case PemObjects.Pkcs7:
                    return new[] { t.A(1625983529), t.A(1625921859) };
                case PemObjects.Cms:
                    return new[] { t.A(1625921883) };
                case PemObjects.PrivateKey:
                    return new[] { t.A(1625992128) };
                case PemObjects.EncryptedPrivateKey:
                    return new[] { t.A(1625990822) };
                case PemObjects.AttributeCertificate:
                    return new[] { t.A(1625991835) };
                case PemObjects.PublicKey:
                    return new[] { t.A(1625991818) };
                default:
                    throw new NotSupportedException(string.Format(t.A(1625922209), pemObject));
            }
        }

        /// <summary>
        /// Always returns the first header in the list, and throws the same NotSupportedException
        /// for an unhandled type.
        /// </summary>
        public static string GetPemHeader(PemObjects pemObject)
        {
            return GetPossiblePemHeaders(pemObject).First();
        }

        /// <summary>
        /// Returns a new list of every entry not equal to cert. No issuer or CA check is made here.
        /// </summary>
        public static IEnumerable<Certificate> GetCACertificates(IEnumerable<Certificate> possibleCAs, Certificate cert)
        {
            return possibleCAs.ToList().FindAll(c => !c.Equals(cert));
        }

        /// <summary>
        /// Blocks the calling thread for the given time. Task.Delay throws for negative values
        /// other than -1 ms, and -1 ms waits forever.
        /// </summary>
        public static void WaitDelay(TimeSpan timeout)
        {
            Task.WaitAll(Task.Delay(timeout));
        }
    }
}
