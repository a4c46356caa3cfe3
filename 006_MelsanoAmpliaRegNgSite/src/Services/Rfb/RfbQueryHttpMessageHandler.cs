/*
 * Configures the HTTP handler used for RFB queries so that it can present a client certificate.
 * The certificate is loaded once, at construction, from configuration.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.Rfb;

public class RfbQueryHttpMessageHandler : BaseHttpMessageHandler
{
    public RfbQueryHttpMessageHandler(IOptions<RfbQueryConfig> rfbQueryConfig, ILogger<RfbQueryHttpMessageHandler> logger) :
        base(rfbQueryConfig, logger)
    {
        // The certificate comes from PfxContent (Base64) when that is set, otherwise from the file
        // at PfxPath. If neither is set, no client certificate is attached.
        byte[]? pfxContent = null;
        if (!string.IsNullOrEmpty(rfbQueryConfig.Value.PfxContent))
            pfxContent = Convert.FromBase64String(rfbQueryConfig.Value.PfxContent);
        else if (!string.IsNullOrEmpty(rfbQueryConfig.Value.PfxPath))
            pfxContent = File.ReadAllBytes(rfbQueryConfig.Value.PfxPath);

        if (pfxContent != null)
        {
            // The PKCS#12 data is opened with the configured PfxPassword, and its key goes into
            // the default key set.
            var pfx =
                X509CertificateLoader.LoadPkcs12(pfxContent, rfbQueryConfig.Value.PfxPassword,
                    X509KeyStorageFlags.DefaultKeySet);
            ClientCertificates.Add(pfx);
        }
    }

    /// <summary>
    /// Hands the base handler the RFB-specific event id that it exposes as
    /// CertificateRejectedEventId.
    /// </summary>
    internal override EventIds CertificateRejectedEventId => EventIds.RfbQueryServerCertificateRejected;
}
