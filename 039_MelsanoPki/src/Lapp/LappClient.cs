using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Lapp.Api;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Lapp {

	/// <summary>
	/// Class for communication with the MELSANO PKI App (LAPP).
	/// </summary>
	internal class LappClient : ICrlStore, ICertificateStore {

		/// <summary>
		/// The lazy singleton below is not guarded by a lock. Two threads racing on first access
		/// may each create an instance. The class holds no instance state, so either instance works
		/// the same.
		/// </summary>
		private static LappClient _LappClient = null;


		private LappClient() {
		}

		/// <summary>
		/// Gets a singleton instance of LAPPClient. It's private because only the Melsano.Pki package can use it.
		/// </summary>
		public static LappClient Instance {
			get {
				if (_LappClient == null) {
					_LappClient = new LappClient();
				}
				return _LappClient;
			}
		}

		// Cria uma lista que contém todos os LAPPs que o LappClient deve consultar.
		// Por enquanto ela tem apenas um LAPP, mas no futuro poderão existir LAPPs replicados.
		private static readonly List<Uri> Lapps = new List<Uri>()
		{
			new Uri(t.A(1625921222))
		};

		// Endpoint to download the latest CRL for an issuer
		private static readonly string LatestCrlServletName = t.A(1625921074);

		// Endpoint to download the most recent CRL from an issuer that expires after the specified date
		private static readonly string ExpiringAfterCrlServletName = t.A(1625921028);

		// Endpoint to download a list of CRLs from an issuer that were issued after the specified date
		private static readonly string IssuedAfterCrlServletName = t.A(1625921126);

		// Endpoint to download a certificate based on subject key identifier
		private static readonly string CertificateByKeyIdServletName = t.A(1625921090);

		// Endpoint to download a certificate based on subject-name and serial-number
		private static readonly string CertificateBySubjectSerialNumberServletName = t.A(1625921116);

		// Endpoint to download a certificate based on it's subject-name
		private static readonly string CertificateBySubject = t.A(1625921409);

		// Endpoint to download a certificate based on its URI
		private static readonly string AIACertificateServletName = t.A(1625921509);

		/// <summary>
		/// Downloads the latest CRL availabe for a CA.
		/// </summary>
		/// <param name="downloadUri">URI of the CA which the latest CRL should be downloaded from</param>
		/// <returns>The downloaded CRL or null if there were problems downloading</returns>
		public byte[] DownloadLatestCrl(Uri downloadUri) {
		    // send the request
			return commonDownload(downloadUri, LatestCrlServletName, PkiConfig.CrlDownloadTimeout);
		}

		/// <summary>
		/// Downloads a certificate from the private store of MelsanoPKI
		/// </summary>
		/// <param name="downloadUri">URI of the CA which the the certificate</param>
		/// <returns>The downloaded certificate or null if there were problems downloading</returns>
		public byte[] DownloadCertificate(Uri downloadUri) {
		    // send the request
			return commonDownload(downloadUri, AIACertificateServletName, PkiConfig.CAIssuersDownloadTimeout);
		}

		/// <summary>
		/// Downloads a data and process possible exception messages
		/// </summary>
		/// <param name="downloadUri">URI of the file that will be downloaded</param>
		/// <param name="servletName">Servlet name</param>
		/// <param name="downloadTimeout">Timeout </param>
		/// <returns>The downloaded data or null if there were problems downloading</returns>
		private byte[] commonDownload(Uri downloadUri, string servletName, TimeSpan downloadTimeout) {
			// check if the LAPP operation is disabled
            if (!PkiConfig.LappEnabled)
				return null;

			// send the request
			try {
				// Any failure is logged and turned into null, so callers cannot tell a disabled
				// service, a network error and an empty answer apart.
				return sendRequest(servletName, getOptions(new DownloadRequest { Uri = downloadUri }), downloadTimeout);
			} catch (Exception ex) {
				Logger.Error(ex, string.Format(t.A(1625921494) /* "Error when downloading file from '{0}'." */, downloadUri));
				return null;
			}
		}

		/// <summary>
		/// Downloads the most recent available CRL of an issuer that expires after a moment
		/// </summary>
		/// <param name="issuerUri">The URI of the issuer to download the CRL from</param>
		/// <param name="issuerName">The name of the certificate issued of the CRL</param>
		/// <param name="lastKnownCrlThisUpdate">The date of the CRL last downloaded, used to prevent downloading the same CRL twice. If there is no known CRL, inform null</param>
		/// <param name="dataExpiringAfter">All CRLs downloaded by this method should be valid beyond this date</param>
		/// <param name="connectionTimeout">The timeout of to download the CRL</param>
		/// <returns>The downloaded CRL or null if there were problems downloading</returns>
		public Crl GetExpiringAfter(Uri issuerUri, Name issuerName, DateTimeOffset lastKnownCrlThisUpdate, DateTimeOffset dataExpiringAfter, TimeSpan connectionTimeout) {
			// send the request
			return get(
                issuerUri,
                issuerName,
                lastKnownCrlThisUpdate,
                cachedCrl => cachedCrl.NextUpdate > dataExpiringAfter,
                ExpiringAfterCrlServletName,
                new CrlExpiringAfterRequest { DataExpiringAfter = dataExpiringAfter },
                connectionTimeout
            );
		}

		/// <summary>
		/// Downloads the most recent available CRL of an issuer that was issued after a moment.
		/// </summary>
		/// <param name="issuerUri">The URI of the issuer to download the CRL from</param>
		/// <param name="issuerName">The name of the certificate issued of the CRL</param>
		/// <param name="lastKnownCrlThisUpdate">The date of the CRL last downloaded, used to prevent downloading the same CRL twice. If there is no known CRL, inform null</param>
		/// <param name="dataIssuedAfter">All CRLs downloaded by this method should be issued after this date</param>
		/// <param name="connectionTimeout">The timeout of to download the CRL</param>
		/// <returns>The downloaded CRL or null if there were problems downloading</returns>
		public Crl GetIssuedAfter(Uri issuerUri, Name issuerName, DateTimeOffset lastKnownCrlThisUpdate, DateTimeOffset dataIssuedAfter, TimeSpan connectionTimeout) {
			// send request
			return get(
                issuerUri,
                issuerName,
                lastKnownCrlThisUpdate,
                cachedCrl => cachedCrl.ThisUpdate > dataIssuedAfter,
                IssuedAfterCrlServletName,
                new CrlIssuedAfterRequest { DataIssuedAfter = dataIssuedAfter },
                connectionTimeout
            );
		}

		/// <summary>
		/// Shared flow for both CRL queries: try the local cache, then send the request, then
		/// possibly cache the result, then schedule a preemptive fetch of the next CRL.
		/// </summary>
		private Crl get(
            Uri issuerUri,
            Name issuerName,
            DateTimeOffset lastKnownCrlThisUpdate,
            Predicate<Crl> validateCachedCrl,
            string servletName,
            BaseCrlRequest requestBody,
            TimeSpan connectionTimeout
        ) {
			// check if the LAPP operation is disabled
			if (!PkiConfig.LappEnabled)
				return null;

			// Check if we have a good cached CRL
			Crl crl;
			// A cached CRL is reused only when it is newer than the last known CRL and also passes
			// the caller's predicate. Otherwise the service is asked.
			if (LocalCrlCache.Instance.TryGet(issuerUri, out crl)) {
				// the cached crl could be used to prevent file download
				if ((crl.ThisUpdate > lastKnownCrlThisUpdate) && validateCachedCrl(crl))
					return crl;
				crl = null;
			}

			// set request options
			requestBody.DataIssuedBefore = lastKnownCrlThisUpdate;
			// The issuer name is sent as DER bytes so the server can match it exactly, without
			// depending on string formatting.
			requestBody.DataIssuerX509NameDer = issuerName.EncodedValue;
			requestBody.Uri = issuerUri;

			// send request
			try {
				// CrlDownloadTimeout is used here, not the connectionTimeout parameter.
				var responseBytes = sendRequest(servletName, getOptions(requestBody), PkiConfig.CrlDownloadTimeout);
				if (responseBytes != null) {
					// If the response is null, crl stays null, since a rejected cached CRL was
					// discarded above.
					crl = Crl.Decode(responseBytes);
				}
				if (crl != null) {
					var reqObj = requestBody as CrlExpiringAfterRequest;
					if (reqObj != null) {
						// the cached crl could be used to prevent file download
						if (PkiTimeProvider.Now - TimeSpan.FromMinutes(10) < reqObj.DataExpiringAfter) {
							LocalCrlCache.Instance.Set(issuerUri, crl);
						}
					}
				}
				// start a preemptive download for the next CRL (don't await)
				OnlineCrlStore.Instance.CheckAndStartPreemptiveCrl(issuerUri);
			} catch (Exception ex) {
				Logger.Error(ex, t.A(1625921285) /* "Error when trying to download CRL." */);
			}

			return crl;
		}

		/// <summary>
		/// Get a certificate from a store based on it's subject and serial number.
		/// </summary>
		/// <param name="name">The certificate subject name</param>
		/// <param name="serialNumber">The certificate serial</param>
		/// <returns>The certificate or null if there were problems downloading</returns>
		public PKCertificate GetCertificate(Name name, BigInteger serialNumber) {
			// check if the LAPP operation is disabled
			if (!PkiConfig.LappEnabled)
				return null;

			// The cache is consulted first, so once a certificate is cached, repeated lookups
			// cause no network traffic.
			PKCertificate certificate = LocalCertificateCache.Instance.GetCertificate(name, serialNumber);
			if (certificate != null) {
				return certificate;
			}

			var requestBody = new CertificateByNameAndSNRequest() {
				DataIssuerX509NameDer = name.EncodedValue,
				SerialNumber = serialNumber.ToString()
			};

			// send request
			try {
				var responseBytes = sendRequest(CertificateBySubjectSerialNumberServletName, getOptions(requestBody), PkiConfig.CAIssuersDownloadTimeout);
				if (responseBytes != null) {
					certificate = PKCertificate.Decode(responseBytes);
					// add certificate to the local cache
					LocalCertificateCache.Instance.AddCertificate(certificate);
				}
			} catch (Exception ex) {
				Logger.Error(ex, t.A(1625921381) /* "Error trying to download certificate." */);
		    }
		    return certificate;
		}

		/// <summary>
		/// Get a certificate from a store based on it's certificate subject key identifier.
		/// </summary>
		/// <param name="keyId">The certificate subject key id</param>
		/// <returns>The downloaded certificate or null if there were problems downloading</returns>
		public PKCertificate GetCertificate(byte[] keyId) {
			// check if the LAPP operation is disabled
			if (!PkiConfig.LappEnabled)
				return null;

			PKCertificate certificate = LocalCertificateCache.Instance.GetCertificate(keyId);
			if (certificate != null) {
				return certificate;
			}

			var requestBody = new CertificateByKeyIdRequest() {
				DataKeyIdentifier = keyId
			};

			// send request
			try {
				var responseBytes = sendRequest(CertificateByKeyIdServletName, getOptions(requestBody), PkiConfig.CAIssuersDownloadTimeout);
				if (responseBytes != null) {
					certificate = PKCertificate.Decode(responseBytes);
					// add certificate to the local cache
					LocalCertificateCache.Instance.AddCertificate(certificate);
				}

				// add certificate to the local cache
				LocalCertificateCache.Instance.AddCertificate(certificate);
			} catch (Exception ex) {
				Logger.Error(ex, t.A(1625921381) /* "Error trying to download certificate." */);
			}

			return certificate;
		}

		/// <summary>
		/// Get the certificates from a store based on the certificate subject.
		/// </summary>
		/// <param name="name">The certificate subject name</param>
		/// <returns>The downloaded certificates</returns>
		public List<PKCertificate> GetCertificates(Name name) {
			// check if the LAPP operation is disabled
			if (!PkiConfig.LappEnabled)
				return null;

			// An empty list, not null, is returned when the service answers nothing or fails. Null
			// means only that the service is disabled.
			var certificates = new List<PKCertificate>();

			var requestBody = new CertificateByNameRequest() {
				DataSubjectX509NameDer = name.EncodedValue
			};

			// send request
			try {
				var responseBytes = sendRequest(CertificateBySubject, getOptions(requestBody), PkiConfig.CAIssuersDownloadTimeout);
				if (responseBytes != null) {
					certificates = Pkcs7CertificateStore.Decode(responseBytes).Certificates;
					// add certificate to the local cache
					certificates.ForEach(c => LocalCertificateCache.Instance.AddCertificate(c));
				}
			} catch (Exception ex) {
				Logger.Error(ex, t.A(1625921381) /* "Error trying to download certificate." */);
			}
		    return certificates;
		}

		/// <summary>
		/// Builds the web request options object, with the passed body.
		/// </summary>
		/// <param name="requestBody">The body to send to the LAPP</param>
		/// <returns>One WebRequestOptions with the body, that will be used to send the request to the LAPP</returns>
		private WebRequestOptions getOptions(BaseLappRequest requestBody) {
			// serialize body
			var webRequestOptions = new WebRequestOptions {
				ContentType = requestBody == null ? null : t.A(1625921360) /* "application/json" */,
				Method = HttpMethods.Post,
				Body = toJsonBody(requestBody)
			};

			return webRequestOptions;
		}

		/// <summary>
		/// Convert a object to a json string.
		/// </summary>
		/// <param name="request">The object to transform in a json string</param>
		/// <returns>The object in json string format</returns>
		private byte[] toJsonBody(Object request) {
			// A null body yields no content type and no body, while the request is still sent as a
			// POST.
			if (request == null) {
				return null;
			}

			// A serializer is created per call from the runtime type, so derived request classes
			// serialize their own extra members.
			DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(request.GetType());
			using (MemoryStream memoryStreamBody = new MemoryStream()) {
				jsonSerializer.WriteObject(memoryStreamBody, request);
				return memoryStreamBody.ToArray();
			}
		}

		/// <summary>
		/// Sends ua request to lapp, sending to all lapps available at 'Lapps' concurrently, and waits for the fast result have arrived, before send the result out.
		/// </summary>
		/// <param name="servletName">The servlet name</param>
		/// <param name="webRequestOptions">The options to be sent to the lapp</param>
		/// <param name="requestTimeout">Specified request timeout</param>
		/// <returns>The response bytes or null if no LAPP answered</returns>
		private byte[] sendRequest(string servletName, WebRequestOptions webRequestOptions, TimeSpan requestTimeout) {

			// this will keep a list of the tasks running concurrently
			List<Task> accessLappsTasks = new List<Task>();

			// this will sync threads access to 'resultBytes'
			object sync = new object();
			// this is the last response from any LAPP succesfully accessed
			byte[] resultBytes = null;
			// this will use to notify threads when the first successful response arrives
			var tokenSource = new CancellationTokenSource();

			// loop through 'Lapps' and run accessLApps for each
			Lapps.ForEach(
				(uri) => {

					// Every configured service is queried in parallel. Errors are swallowed per
					// endpoint, so one failing endpoint does not fail the whole request.
					Action accessLApps = () => {
						try {
							// build uri for this java servlet
							var servletUri = new Uri(uri, servletName);

							// send request and get the response bytes
							byte[] responseBytes = InternalUtil.DownloadData(
								servletUri,
								requestTimeout,
								t.A(1625921173) /* "application/octet-stream" */,
								webRequestOptions
							);

							if (responseBytes != null) {
								// The lock serializes writes to resultBytes. Whichever endpoint
								// finishes last overwrites the earlier answer, and the first one
								// triggers the cancellation.
								lock (sync) {
									resultBytes = responseBytes;
									// when the first result arrives, notify the other threads.
									Logger.Trace(t.A(1625921248) + servletUri.Authority);
									tokenSource.Cancel();
								};
							}
						} catch {
							// ignore exceptions
						}

					};

					// run the delegate 'accessLApps' in a new thread, the thread will receive the cancellationtoken to respond to cancellation, causing a taskCanceledException to be thrown.
					accessLappsTasks.Add(Task.Factory.StartNew(accessLApps, tokenSource.Token));

				}
			);

			// wait for the tasks to complete, and their results to be set.
			Task.WaitAll(accessLappsTasks.ToArray());

			// Cancelling the token only prevents tasks that have not yet started. WaitAll still
			// waits for downloads already running.
			return resultBytes;
		}
	}
}
