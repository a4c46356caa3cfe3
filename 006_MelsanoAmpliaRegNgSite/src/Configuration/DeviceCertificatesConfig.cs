/*
 * Two Guid ids for device certificates, filled by DeviceCertificatesConfigurator.
 */
using System;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class DeviceCertificatesConfig
    {
        public Guid CAId { get; set; }

        public Guid TemplateId { get; set; }
    }
}
