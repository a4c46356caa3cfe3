using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Builds API models from stored entities, loading from the stores what the model needs besides the
/// entity (the certificate content and its decoded parameters).
/// </summary>
public class ScopedModelConverter(
    ModelConverter modelConverter,
    ICertificateStore certificateStore,
    ICertificateFormatterProvider certificateFormatterProvider)
{
    public async Task<ManagedCertificateModel> ToModelAsync(ManagedCertificate c)
    {
        var pkCert = await certificateStore.GetPKCertificateAsync(c.CertificateId.Value);
        return modelConverter.ToModel(c, pkCert);
    }

    /// <param name="onlyPublicInformation">If true, the certificate content is left out of the model</param>
    public async Task<CertificateModel2> ToModel2Async(Entities.Certificate cert, bool onlyPublicInformation)
    {
        var bytes = await certificateStore.GetAsync(cert.Id);
        var decodedCert = Classes.Util.DecodeCertificate(bytes, cert.Kind);
        CertificateParameters parameters = null;
        if (cert.Format != null)
        {
            parameters = certificateFormatterProvider.GetCertificateFormatter(cert.Format.Value).DecodeCertificate(decodedCert);
        }
        return modelConverter.ToModel2(cert, decodedCert, parameters, fillContent: !onlyPublicInformation);
    }
}
