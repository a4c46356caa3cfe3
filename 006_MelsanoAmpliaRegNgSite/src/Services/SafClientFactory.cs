/*
 * Builds SOAP clients for the SAF service from bound configuration, and refuses when the service
 * is disabled or not configured. Every client gets the same client certificate, which is loaded
 * lazily on first use from base64 PFX content or a file path and then reused. Server certificate
 * checking is either turned off, pinned to a configured thumbprint through a nested validator, or
 * left at the default when neither option is set. The configured send timeout is applied to each
 * client's binding.
 */
namespace Melsano.AmpliaRegNg.Site.Services;

using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Configuration;
using Classes;
using Melsano.AmpliaRegNg.Api;
using Microsoft.Extensions.Options;
using SafClient;
using System.IdentityModel.Selectors;
using System.ServiceModel.Security;

public class SafClientFactory
{
    private readonly IOptions<SafConfig> config;
    private readonly ILogger<SafClientFactory> logger;

    /// <summary>
    /// Loaded once and shared by all clients; the first load is guarded by certificateLoadMutex.
    /// </summary>
    private X509Certificate2? certificate;
    private object certificateLoadMutex = new();

    public SafClientFactory(IOptions<SafConfig> config, ILogger<SafClientFactory> logger)
    {
        this.config = config;
        this.logger = logger;
    }

    /// <summary>
    /// Accepts a server certificate only if the hex hash of its raw bytes equals the configured
    /// thumbprint.
    /// </summary>
    private class PinnedCertificateValidator : X509CertificateValidator {
        private readonly ILogger logger;
        private readonly string serverCertificateThumbprint;

        public PinnedCertificateValidator(ILogger logger, string serverCertificateThumbprint) {
            this.logger = logger;
            this.serverCertificateThumbprint = serverCertificateThumbprint;
        }

        public override void Validate(X509Certificate2 certificate) {
            // Hex uses two characters per byte, so a 64-character thumbprint asks Util for a
            // 32-byte hash algorithm.
            var hash = Util.GetHashAlgorithmByLength(serverCertificateThumbprint.Length / 2);
            var thumbprint = Convert.ToHexString(hash.ComputeHash(certificate.RawData));

            // The comparison ignores case because ToHexString emits uppercase, while the
            // configured thumbprint may be lowercase.
            if (!serverCertificateThumbprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase)) {
                logger.LogWarning(
                    EventIds.SafServerCertificateRejected,
                    "Server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}",
                    serverCertificateThumbprint,
                    thumbprint,
                    Convert.ToBase64String(certificate.RawData));
                // Throwing from Validate is how the validator rejects the server certificate; the
                // full certificate was logged just before.
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException($"Bad server certificate (expected thumbprint: '{serverCertificateThumbprint}', actual: '{thumbprint}')");
            }

            return;
        }
    }

    public SistemaAntiFraude CreateClient()
    {
        if (!config.Value.Enabled)
            throw new ApiException(ErrorCodes.Unavailable, "SAF is disabled");

        if (!config.Value.IsConfigured())
            throw new ApiException(ErrorCodes.Unconfigured, "SAF is not configured");

        var client = new SistemaAntiFraudeClient(SistemaAntiFraudeClient.EndpointConfiguration.BasicHttpsBinding_SistemaAntiFraude, config.Value.Endpoint);
        client.ClientCredentials.ClientCertificate.Certificate = getCertificate();

        // Turning validation off takes precedence; a configured thumbprint is used only when this
        // flag is false.
        if (config.Value.DangerousAcceptAnyServerCertificate) {
            client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication {
                CertificateValidationMode = X509CertificateValidationMode.None
            };
        }
        else if (!string.IsNullOrEmpty(config.Value.ServerCertificateThumbprint)) {
            client.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication {
                CertificateValidationMode = X509CertificateValidationMode.Custom,
                CustomCertificateValidator = new PinnedCertificateValidator(logger, config.Value.ServerCertificateThumbprint)
            };
        }

        client.Endpoint.Binding.SendTimeout = config.Value.SendTimeout;

        return client;
    }

    private X509Certificate2 getCertificate()
    {
        // Double-checked locking: the outer check skips the lock once the certificate is loaded,
        // and the inner check stops two threads from both loading it.
        if (certificate == null)
            lock (certificateLoadMutex)
                if (certificate == null)
                    if (!string.IsNullOrEmpty(config.Value.PfxContent)) {
                        var bytes = Convert.FromBase64String(config.Value.PfxContent);
                        certificate = X509CertificateLoader.LoadPkcs12(bytes, config.Value.PfxPassword, X509KeyStorageFlags.DefaultKeySet, null);
                    } else if (!string.IsNullOrEmpty(config.Value.PfxPath)) {
                        certificate = X509CertificateLoader.LoadPkcs12FromFile(config.Value.PfxPath, config.Value.PfxPassword, X509KeyStorageFlags.DefaultKeySet, null);
                    }

        // When neither source is set, nothing is cached, so every call retries the load and
        // throws.
        if (certificate == null)
            throw new NotSupportedException();

        return certificate;
    }
}
