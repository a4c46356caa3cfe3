using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// The clickwrap consent: the terms (the current terms of use version) a signer must agree to before signing, on the
/// signature paths the configuration turns it on for.
/// </summary>
public class ClickwrapConsentService
{
    private readonly IOptions<ClickwrapConsentConfig> clickwrapConsentConfig;
    private readonly TermsOfUseRepository termsOfUseRepository;

    public ClickwrapConsentService(IOptions<ClickwrapConsentConfig> clickwrapConsentConfig, TermsOfUseRepository termsOfUseRepository)
    {
        this.clickwrapConsentConfig = clickwrapConsentConfig;
        this.termsOfUseRepository = termsOfUseRepository;
    }

    /// <summary>
    /// The term the participant is shown for the document: null when no path of the document's signature type asks for
    /// consent or no terms of use version is registered.
    /// </summary>
    public async Task<ClickwrapTermModel> ResolveTermAsync(Document doc, User user, bool viaTicket)
    {
        var config = clickwrapConsentConfig.Value;
        var requiredForElectronicSignature = config.RequiresConsent(doc.SignatureType, ClickwrapSigningPath.Electronic);
        var requiredForCertificateSignature = config.RequiresConsent(doc.SignatureType, ClickwrapSigningPath.Certificate);
        if (!requiredForElectronicSignature && !requiredForCertificateSignature)
            return null;

        var terms = await termsOfUseRepository.GetCurrentTermsVersionAsync();
        if (terms == null)
            return null;

        return new ClickwrapTermModel
        {
            Version = terms.Id.ToString(),
            RequiredForElectronicSignature = requiredForElectronicSignature,
            RequiredForCertificateSignature = requiredForCertificateSignature,
        };
    }
}
