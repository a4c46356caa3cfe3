/*
 * Serves as the primary HTTP handler for audit calls and can replace default server certificate
 * validation with accept-all or thumbprint pinning, both taken from the options. The callback is
 * installed only in the constructor, so the options seen there decide whether custom validation
 * happens at all. After that, each certificate check reads the options value again.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Audit.Client
{
    internal class AuditHttpMessageHandler : HttpClientHandler
    {
        private readonly IOptions<AuditOptions> options;
        private readonly ILogger<AuditHttpMessageHandler> logger;

        public AuditHttpMessageHandler(IOptions<AuditOptions> options, ILogger<AuditHttpMessageHandler> logger)
        {
            this.options = options;
            this.logger = logger;

            // Once the callback is set, the platform's chain and policy-error results are not used
            // and only validateServerCertificate decides.
            if (options.Value.DangerousAcceptAnyServerCertificate 
                || !String.IsNullOrEmpty(options.Value.ServerCertificateThumbprint))
            {
                this.ServerCertificateCustomValidationCallback = this.validateServerCertificate;
            }
        }

        private bool validateServerCertificate(
            HttpRequestMessage request, 
            X509Certificate2 certificate, 
            X509Chain chain, 
            System.Net.Security.SslPolicyErrors policyErrors)
        {
            if (this.options.Value.DangerousAcceptAnyServerCertificate)
                return true;

            // The thumbprint's hex length picks the hash: 40 characters mean 20 bytes and SHA1, 64
            // mean 32 bytes and SHA256, and other lengths throw NotSupportedException.
            var hashAlgorithm = InternalUtil.GetHashAlgorithmByLength(this.options.Value.ServerCertificateThumbprint.Length / 2);
            var thumb = InternalUtil.ConvertToHexString(hashAlgorithm.ComputeHash(certificate.RawData));
            if (!this.options.Value.ServerCertificateThumbprint
                .Equals(thumb, StringComparison.OrdinalIgnoreCase))
            {
                // The full certificate is logged as base64 so a mismatch can be inspected later.
                this.logger.LogWarning(
                    "Audit server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}",
                    this.options.Value.ServerCertificateThumbprint,
                    thumb,
                    Convert.ToBase64String(certificate.RawData));

                return false;
            }

            return true;
        }
    }
}
