/*
 * Builds DeviceCertificatesConfig from the Amplia:DeviceCertificates configuration section,
 * falling back field by field to the obsolete ids in AppGeneralConfig.
 */
using Melsano.AmpliaRegNg.Api;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class DeviceCertificatesConfigurator : IConfigureOptions<DeviceCertificatesConfig>
    {
        private readonly IConfiguration configuration;
        private readonly IOptions<AppGeneralConfig> appConfig;
        public DeviceCertificatesConfigurator(IConfiguration configuration, IOptions<AppGeneralConfig> appConfig)
        {
            this.configuration = configuration;
            this.appConfig = appConfig;
        }
        public void Configure(DeviceCertificatesConfig options)
        {
            var existingConfig = configuration.GetSection("Amplia:DeviceCertificates").Get<DeviceCertificatesConfig>();
            // A missing section makes Get return null, and an unset id binds as Guid.Empty; either
            // way the legacy value is used. So if the section sets only CAId, TemplateId still
            // comes from AppGeneralConfig.
            options.CAId = existingConfig != null && existingConfig.CAId != default ? existingConfig.CAId : appConfig.Value.DeviceCertificateAmpliaCaId;
            options.TemplateId = existingConfig != null && existingConfig.TemplateId != default ? existingConfig.TemplateId : appConfig.Value.DeviceCertificateAmpliaTemplateId;
        }
    }
}
