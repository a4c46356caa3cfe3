/*
 * Acertpix version of the shared HTTP message handler, differing only in the event id it reports
 * for server certificate rejections.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;

public class AcertpixHttpMessageHandler : BaseHttpMessageHandler
{
    public AcertpixHttpMessageHandler(IOptions<AcertpixConfig> config, ILogger<AcertpixHttpMessageHandler> logger) 
        : base(config, logger)
    { 
    }

    /// <summary>
    /// Logs rejected Acertpix server certificates under this service's own event id.
    /// </summary>
    internal override EventIds CertificateRejectedEventId
    {
        get { return EventIds.AcertpixServerCertificateRejected; }
    }
}
