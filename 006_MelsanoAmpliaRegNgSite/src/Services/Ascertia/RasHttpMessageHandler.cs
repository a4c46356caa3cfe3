/*
 * HTTP handler for RAS traffic, built on BaseHttpMessageHandler with the ADSS config and a logger.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia
{
    public class RasHttpMessageHandler : BaseHttpMessageHandler
    {
        public RasHttpMessageHandler(IOptions<AscertiaAdssConfig> config, ILogger<RasHttpMessageHandler> logger) : base(config, logger)
        {
        }

        /// <summary>
        /// Its only override: certificate rejections are reported under the RAS-specific event id.
        /// </summary>
        internal override EventIds CertificateRejectedEventId => EventIds.RasServerCertificateRejected;
    }
}
