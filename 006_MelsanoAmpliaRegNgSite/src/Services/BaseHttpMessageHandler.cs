/*
 * Base HttpClientHandler whose constructor picks how server TLS certificates are checked, using
 * IHttpClientOptions. When DangerousAcceptAnyServerCertificate is set, it uses the accept-any
 * validator. Otherwise, when ServerCertificateThumbprint is non-empty, it pins to that thumbprint,
 * and failing both it keeps the handler's default validation. Subclasses supply the event id
 * logged when a pinned certificate is rejected.
 */
using Melsano.AmpliaRegNg.Site.Classes;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.AmpliaRegNg.Site.Services;

public abstract class BaseHttpMessageHandler : HttpClientHandler
{
    internal abstract EventIds CertificateRejectedEventId { get; }

    private readonly IOptions<IHttpClientOptions> config;
    private readonly ILogger logger;

    public BaseHttpMessageHandler(
        IOptions<IHttpClientOptions> config,
        ILogger logger
    )
    {
        this.config = config;
        this.logger = logger;

        if (config.Value.DangerousAcceptAnyServerCertificate)
        {
            ServerCertificateCustomValidationCallback = DangerousAcceptAnyServerCertificateValidator;
        }
        else if (!string.IsNullOrEmpty(config.Value.ServerCertificateThumbprint))
        {
            ServerCertificateCustomValidationCallback = AcceptPinnedServerCertificateValidator;
        }
    }

    private bool AcceptPinnedServerCertificateValidator(
        HttpRequestMessage request,
        X509Certificate2 certificate,
        X509Chain chain,
        SslPolicyErrors policyErrors
    )
    {
        // The thumbprint is hex with two characters per byte, so half its length is the digest
        // size handed over to pick the hash, e.g. 64 hex characters give 32.
        HashAlgorithm hashAlgorithm = Util.GetHashAlgorithmByLength(config.Value.ServerCertificateThumbprint.Length / 2);
        // The hash covers the certificate's raw bytes, and the comparison below ignores case, so
        // upper- or lower-case hex in the configuration both match.
        var certificateThumbprint = Convert.ToHexString(hashAlgorithm.ComputeHash(certificate.RawData));

        if (!config.Value.ServerCertificateThumbprint.Equals(certificateThumbprint, StringComparison.OrdinalIgnoreCase))
        {
            logger.LogWarning(
                CertificateRejectedEventId,
                "Server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}",
                config.Value.ServerCertificateThumbprint,
                certificateThumbprint,
                Convert.ToBase64String(certificate.RawData)
            );
            return false;
        }
        return true;
    }
}
