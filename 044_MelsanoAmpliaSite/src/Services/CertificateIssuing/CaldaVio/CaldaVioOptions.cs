/*
 * Settings for the CaldaVio services: the API endpoint, and automatic success reporting, which is
 * on by default.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
    public class CaldaVioOptions
    {
        public string Endpoint { get; set; }
        public Uri EndpointUri => new Uri(Endpoint);

        public bool AutoReportSuccess { get; set; } = true;
    }
}
