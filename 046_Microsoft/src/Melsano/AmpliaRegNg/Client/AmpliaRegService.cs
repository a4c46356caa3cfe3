/*
 * Checks the server certificate on HTTPS calls to the Amplia Reg endpoint against settings held in
 * AmpliaRegOptions. When the handler is built, it reads the options and installs its own callback
 * only if the accept-any flag or a thumbprint is set. That callback either accepts every
 * certificate or hashes the presented certificate and compares the hex digest to the configured
 * thumbprint. On a mismatch it logs the expected and actual values and the certificate. The
 * options class also offers seconds and culture-name views that convert to and from the typed
 * Timeout and Culture properties.
 */
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using P4API = Melsano.AmpliaRegNg.Api;

using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Client {
    /// <summary>
    /// Primary handler for the typed Amplia Reg HttpClient; deriving from HttpClientHandler lets
    /// the validation callback take part in the platform's TLS handshake.
    /// </summary>
    internal class AmpliaRegHttpMessageHandler : HttpClientHandler {

        private readonly IOptions<AmpliaRegOptions> options;
        private readonly ILogger<AmpliaRegHttpMessageHandler> logger;

        public AmpliaRegHttpMessageHandler(IOptions<AmpliaRegOptions> options, ILogger<AmpliaRegHttpMessageHandler> logger) {
            this.options = options;
            this.logger = logger;
            // With neither setting present the callback stays unset, so the platform's default
            // certificate validation applies unchanged.
            if (options.Value.DangerousAcceptAnyServerCertificate || !string.IsNullOrEmpty(options.Value.ServerCertificateThumbprint)) {
                ServerCertificateCustomValidationCallback = validateServerCertificate;
            }
        }

        private bool validateServerCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors) {
            // Checked first, so when both settings are given the thumbprint is never compared.
            if (options.Value.DangerousAcceptAnyServerCertificate) {
                return true;
            }

            // The thumbprint's hex length halved gives the digest size in bytes (a 40-character
            // thumbprint yields 20), and InternalUtil picks the hash algorithm for that size
            // before hashing the certificate's raw bytes.
            string actualThumbprint = InternalUtil.ConvertToHexString(InternalUtil.GetHashAlgorithmByLength(options.Value.ServerCertificateThumbprint.Length/2).ComputeHash(certificate.RawData));
            // Case is ignored, so upper- or lower-case hex in configuration matches the same
            // digest; chain and policyErrors play no part in this decision.
            if (!options.Value.ServerCertificateThumbprint.Equals(actualThumbprint, StringComparison.OrdinalIgnoreCase)) {
                logger.LogWarning(
                        "Amplia Reg server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}",
                        options.Value.ServerCertificateThumbprint,
                        actualThumbprint,
                        Convert.ToBase64String(certificate.RawData)
                        );
                // Returning false rejects the certificate, so the handshake and the request fail
                // before any request data is sent.
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Options for Amplia Reg service integration.
    /// </summary>
    public class AmpliaRegOptions {
        /// <summary>
        /// Gets or sets the Amplia Reg endpoint URL.
        /// </summary>
        public string Endpoint { get; set; }
        /// <summary>
        /// Gets or sets the API key for authentication.
        /// </summary>
        public string ApiKey { get; set; }
        /// <summary>
        /// Gets or sets HTTP Timeout used for API requests.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// Gets or sets HTTP Timeout used for API requests, in seconds.
        /// </summary>
        public double? TimeoutSeconds {
            // A null Timeout reads as null; otherwise it is the whole span in seconds, so 00:01:30
            // reads as 90.
            get { return Timeout?.TotalSeconds; }
            // Writing 2.5 stores a 2.5-second TimeSpan, and writing null clears Timeout.
            set { Timeout = value.HasValue ? TimeSpan.FromSeconds(value.Value) : null; }
        }

        /// <summary>
        /// Gets or sets the CultureInfo to provide in requests, when an explicit culture is not provided.
        /// </summary>
        public System.Globalization.CultureInfo Culture { get; set; }
        /// <summary>
        /// Gets or sets the name of the culture to provide in requests, when an explicit culture is not provided.
        /// This value will be used to construct a CultureInfo instance using the CultureName property.
        /// </summary>
        public string CultureName { get { return Culture?.Name; } set { Culture = !string.IsNullOrEmpty(value) ? new System.Globalization.CultureInfo(value) : null; } }

        /// <summary>
        /// Gets or sets the optional subscription id to provide in new requests, when a subscription id is not
        /// explicitly provided.
        /// Warning: if this value is invalid or inaccessible, subsequent requests may fail.
        /// </summary>
        public Guid? DefaultSubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to accept any server certificate when establishing a secure connection (HTTPS).
        /// DANGER: when set to true, any certificate, including forged certificates, self-signed certificates, and
        /// even certificates with invalid expiration dates, will be accepted.  Use this only for testing against a
        /// development gateway service.
        /// </summary>
        public bool DangerousAcceptAnyServerCertificate { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the expected server certificate, used to validate the server certificate, when establishing a secure connection (HTTPS).
        /// </summary>
        public string ServerCertificateThumbprint { get; set; }

    }

}
