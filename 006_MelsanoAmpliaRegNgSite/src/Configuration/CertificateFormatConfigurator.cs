/*
 * Fills CertificateFormatConfig.CertificateFormats by appending the order's additional formats to
 * the formats the current flavour enables, dropping repeats while keeping first-seen order. For
 * example, flavour formats A and B plus additional formats B and C give A, B, C. Any value bound
 * earlier is replaced.
 */
using System.Linq;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class CertificateFormatConfigurator : IConfigureOptions<CertificateFormatConfig>
    {
        private readonly IFlavourService flavourService;
        private readonly IOptions<OrderConfig> orderConfig;
        public CertificateFormatConfigurator(IFlavourService flavourService, IOptions<OrderConfig> orderConfig)
        {
            this.flavourService = flavourService;
            this.orderConfig = orderConfig;
        }
        public void Configure(CertificateFormatConfig options)
            => options.CertificateFormats = flavourService.EnabledCertificateFormats.Concat(orderConfig.Value.AdditionalCertificateFormatsList).Distinct().ToList();
    }
}
