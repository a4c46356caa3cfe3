/*
 * Builds the HTTP handler used by FortFaceClient, with a client certificate and server certificate
 * validation taken from FortFaceConfig. The factory only passes on its config and logger, so each
 * handler it creates reads the same settings. The handler decides everything in its constructor:
 * it loads a PKCS#12 certificate from inline base64 or from a file, then either accepts any server
 * certificate, pins it by thumbprint, or leaves the default validation in place.
 */
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Melsano.TelreTo.Site.Classes;
using System.Net.Security;

namespace Melsano.TelreTo.Site.Services.FortFace
{
    public class FortFaceHttpMessageHandlerFactory
    {
        private readonly IOptions<FortFaceConfig> config;
        private readonly ILogger<FortFaceHttpMessageHandler> logger;

        public FortFaceHttpMessageHandlerFactory(IOptions<FortFaceConfig> config, ILogger<FortFaceHttpMessageHandler> logger)
        {
            this.config = config;
            this.logger = logger;
        }

        public FortFaceHttpMessageHandler Create()
        {
            return new FortFaceHttpMessageHandler(config, logger);
        }
    }

    public class FortFaceHttpMessageHandler : HttpClientHandler
    {
        private readonly IOptions<FortFaceConfig> config;
        private readonly ILogger<FortFaceHttpMessageHandler> logger;

        public FortFaceHttpMessageHandler(IOptions<FortFaceConfig> config, ILogger<FortFaceHttpMessageHandler> logger)
        {
            this.config = config;
            this.logger = logger;

            // A client certificate is loaded when either source is set; with neither set, the
            // handler sends no client certificate.
            if (!string.IsNullOrEmpty(config.Value.PfxContent) || !string.IsNullOrEmpty(config.Value.PfxPath))
            {
                // Inline content wins when both are configured, and the file path is read only
                // when PfxContent is empty.
                byte[] pfxBytes = !string.IsNullOrEmpty(config.Value.PfxContent) ?
                    Convert.FromBase64String(config.Value.PfxContent) : File.ReadAllBytes(config.Value.PfxPath!);
                // A missing password is passed on as an empty string.
                var certificate = X509CertificateLoader.LoadPkcs12(pfxBytes, config.Value.PfxPassword ?? string.Empty);
                this.ClientCertificateOptions = ClientCertificateOption.Manual;
                this.ClientCertificates.Add(certificate);
            }

            // This flag is checked first, so when it is set any configured thumbprint is ignored.
            if (config.Value.DangerousAcceptAnyServerCertificate)
            {
                // Configure a way to test connection with FortFace Server API with self-signed certificate
                // WARNING: the following is a security risk and should be used only for testing purpose
                this.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }
            else if (!string.IsNullOrEmpty(config.Value.ServerCertificateThumbprint))
            {
                // With neither option set, no callback is assigned and the handler's default
                // certificate validation applies.
                this.ServerCertificateCustomValidationCallback = acceptPinnedServerCertificateValidator;
            }
        }

        private bool acceptPinnedServerCertificateValidator(HttpRequestMessage request,
            X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors policyErrors)
        {
            // The hex thumbprint has two characters per byte, so its length picks the hash size; a
            // 64-character thumbprint asks for a 32-byte algorithm.
            var hashAlgorithm = Util.GetHashAlgorithmByLength(config.Value.ServerCertificateThumbprint!.Length / 2);
            // The hash covers the certificate's raw encoded bytes, and Convert.ToHexString returns
            // uppercase hex, so the comparison below ignores case to accept a lowercase configured
            // value.
            var thumbprint = Convert.ToHexString(hashAlgorithm.ComputeHash(certificate!.RawData));
            if (!config.Value.ServerCertificateThumbprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                // The full rejected certificate is logged in base64 along with both thumbprints so
                // the mismatch can be checked.
                logger.LogWarning(EventIds.FortFaceServerCertificateRejected, "Server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}",
                    config.Value.ServerCertificateThumbprint, thumbprint, Convert.ToBase64String(certificate!.RawData));
                return false;
            }
            return true;
        }
    }
}
