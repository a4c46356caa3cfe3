/*
 * Returns the metadata handler, PDF marking and attribute-certificate integration implementations,
 * each obtained through the caller-supplied IServiceProvider.
 */
using System;

namespace Melsano.TelreTo.Site.Services
{
    public interface IServiceResolver
    {
        IMetadataHandler GetMetadataValidator(IServiceProvider serviceProvider);
        IPdfMarkingService GetPdfMarkingService(IServiceProvider serviceProvider);
        IAttributeCertificateIntegrationService GetAttributeCertificateIntegrationService(IServiceProvider serviceProvider);
    }
}
