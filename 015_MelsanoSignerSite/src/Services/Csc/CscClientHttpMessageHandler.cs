/*
 * Picks the server-certificate validation for CSC HTTP calls once, at construction. If
 * DangerousAcceptAnyServerCertificates is set, that choice wins. Otherwise
 * UsePinnedServerCertificates enables a thumbprint check, and with neither flag the default
 * validation applies. The pinned check finds the configured service whose endpoint authority
 * matches the request. It hashes the certificate's raw bytes with an algorithm chosen by the
 * expected thumbprint's length and compares the hex result without regard to case.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Csc;

public class CscClientHttpMessageHandler : HttpClientHandler
{
    private readonly IOptions<CscConfig> config;
    private readonly ILogger logger;

    internal EventIds CertificateRejectedEventId => EventIds.CscClientServerCertificateRejected;

    public CscClientHttpMessageHandler(IOptions<CscConfig> config, ILogger<CscClientHttpMessageHandler> logger)
    {
        this.config = config;
        this.logger = logger;
        if (config.Value.DangerousAcceptAnyServerCertificates)
        {
            ServerCertificateCustomValidationCallback = DangerousAcceptAnyServerCertificateValidator;
            return;
        }
        if (config.Value.UsePinnedServerCertificates)
        {
            ServerCertificateCustomValidationCallback = acceptPinnedServerCertificateValidator;
        }
    }

    private bool acceptPinnedServerCertificateValidator(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors policyErrors)
    {
        // Authority holds the host plus any non-default port, so a request to host:8443 matches
        // only an endpoint with that same port; the first matching service wins.
        var config = this.config.Value.Services.Values.FirstOrDefault(s => s.Endpoint.Authority == request.RequestUri!.Authority);
        // A request with no matching service, or a service with no thumbprint, is refused, and the
        // certificate is logged as Base64.
        if (string.IsNullOrEmpty(config?.ServerCertificateThumbprint))
        {
            logger.LogWarning(CertificateRejectedEventId, "Server certificate failed validation (no expected thumbprint configured for: '{Authority}') -- certificate: {Certificate}", request.RequestUri!.Authority, Convert.ToBase64String(certificate.RawData));
            return false;
        }
        // The thumbprint is hex, two characters per byte: 64 characters give 32 bytes, which
        // selects SHA-256. The decision rests only on this hash; chain and policyErrors are not
        // examined.
        using var hashAlgorithm = getHashAlgorithmByLength(config.ServerCertificateThumbprint.Length / 2);
        var actualThumbprint = Convert.ToHexString(hashAlgorithm.ComputeHash(certificate.RawData));
        if (!config.ServerCertificateThumbprint.Equals(actualThumbprint, StringComparison.OrdinalIgnoreCase))
        {
            logger.LogWarning(CertificateRejectedEventId, "Server certificate failed validation (expected thumbprint: '{ExpectedThumbprint}', actual: '{ActualThumbprint}') -- certificate: {Certificate}", config.ServerCertificateThumbprint, actualThumbprint, Convert.ToBase64String(certificate.RawData));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Maps a digest size in bytes to the hash that produces it: 20 gives SHA-1, 32 SHA-256, 48
    /// SHA-384, 64 SHA-512. Any other size throws.
    /// </summary>
    private static HashAlgorithm getHashAlgorithmByLength(int byteLength)
    {
        return byteLength switch
        {
            20 => SHA1.Create(),
            32 => SHA256.Create(),
            48 => SHA384.Create(),
            64 => SHA512.Create(),
            _ => throw new NotSupportedException($"Unsupported hash length: {byteLength}")
        };
    }
}
