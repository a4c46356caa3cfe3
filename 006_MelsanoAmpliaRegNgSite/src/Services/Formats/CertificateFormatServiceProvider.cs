/*
 * Picks the certificate format service for a CertificateFormats value by resolving its concrete
 * class from the dependency-injection container. Brazil, Paraguay, Cabo Verde and SSL each map to
 * one service type, which must be registered or GetRequiredService throws. Any other format value
 * throws NotImplementedException.
 */
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Site.Services.Formats;

public class CertificateFormatServiceProvider(IServiceProvider serviceProvider)
{
    public ICertificateFormatService GetService(CertificateFormats format)
    {
        switch (format)
        {
            case CertificateFormats.Brazil:
                return serviceProvider.GetRequiredService<BrazilCertificateFormatService>();
            case CertificateFormats.Paraguay:
                return serviceProvider.GetRequiredService<ParaguayCertificateFormatService>();
            case CertificateFormats.CaboVerde:
                return serviceProvider.GetRequiredService<CaboVerdeCertificateFormatService>();
            case CertificateFormats.SSL:
                return serviceProvider.GetRequiredService<SslCertificateFormatService>();
            default:
                throw new NotImplementedException();
        }
    }
}
