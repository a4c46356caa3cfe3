/*
 * Configures the HTTP handler for RFB queries once, from RfbQueryConfig, when it is constructed.
 * It picks how server certificates are validated: accept any, pin by thumbprint, or keep the
 * default. It also attaches a client certificate read from base64 content or from a file path. The
 * pinned validator hashes the server certificate's raw bytes, using an algorithm chosen from the
 * configured thumbprint's length.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Melsano.AmpliaRegNg.Site.Services;

public class RfbQueryHttpMessageHandler : HttpClientHandler
{
    private readonly IOptions<RfbQueryConfig> rfbQueryConfig;
    private readonly ILogger<RfbQueryHttpMessageHandler> logger;

    public RfbQueryHttpMessageHandler(IOptions<RfbQueryConfig> rfbQueryConfig, ILogger<RfbQueryHttpMessageHandler> logger)
    {
        this.rfbQueryConfig = rfbQueryConfig;
        this.logger = logger;

        if (rfbQueryConfig.Value.DangerousAcceptAnyServerCertificate)
        {
            ServerCertificateCustomValidationCallback = DangerousAcceptAnyServerCertificateValidator;
        }
        else if (!string.IsNullOrEmpty(rfbQueryConfig.Value.ServerCertificateThumbprint))
        {
            // Pinning applies only when accept-any is off. With neither setting, the handler's
            // default validation stays.
            ServerCertificateCustomValidationCallback = acceptPinnedServerCertificateValidator;
        }

        byte[]? pfx = null;

        // Inline base64 content takes precedence over PfxPath. With neither set, no client
        // certificate is added.
        if (!string.IsNullOrEmpty(rfbQueryConfig.Value.PfxContent))
        {
            pfx = Convert.FromBase64String(rfbQueryConfig.Value.PfxContent);
        }
        else if (!string.IsNullOrEmpty(rfbQueryConfig.Value.PfxPath))
        {
            pfx = File.ReadAllBytes(rfbQueryConfig.Value.PfxPath);
        }

        if(pfx is not null)
        {
            var clientCertificate = new X509Certificate2(pfx, rfbQueryConfig.Value.PfxPassword);
            ClientCertificates.Add(clientCertificate);
        }
    }

    private bool acceptPinnedServerCertificateValidator(HttpRequestMessage request, X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors policyErrors)
    {
        // The thumbprint is hex, two characters per byte, so half its length is the digest size in
        // bytes. For example, 64 characters gives 32.
        var hashAlgorithm = Util.GetHashAlgorithmByLength(rfbQueryConfig.Value.ServerCertificateThumbprint!.Length / 2);
        // Convert.ToHexString yields uppercase, hence the case-insensitive comparison below.
        var hash = Convert.ToHexString(hashAlgorithm.ComputeHash(certificate!.RawData));
        
        if (!rfbQueryConfig.Value.ServerCertificateThumbprint.Equals(hash, StringComparison.OrdinalIgnoreCase))
        {
            logger.LogWarning(EventIds.RfbQueryServerCertificateRejected,
                "RFB query server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}",
                rfbQueryConfig.Value.ServerCertificateThumbprint, hash, Convert.ToBase64String(certificate.RawData));

            return false;
        }

        // A matching thumbprint alone accepts the certificate; policyErrors and chain are not
        // consulted.
        return true;
    }
}
