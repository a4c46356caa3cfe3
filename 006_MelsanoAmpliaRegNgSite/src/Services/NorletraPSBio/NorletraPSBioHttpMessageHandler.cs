/*
 * HTTP message handler for the PSBio service, built on BaseHttpMessageHandler with this service's
 * config and logger.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;

public class NorletraPSBioHttpMessageHandler(
    IOptions<NorletraPSBioConfig> config,
    ILogger<NorletraPSBioHttpMessageHandler> logger)
    : BaseHttpMessageHandler(config, logger)
{
    /// <summary>
    /// Gives the base handler this service's certificate-rejection event ID.
    /// </summary>
    internal override EventIds CertificateRejectedEventId => EventIds.NorletraPSBioServerCertificateRejected;
}
