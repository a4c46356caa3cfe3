using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// The clickwrap consent: the terms (the current terms of use version) a signer must agree to before signing, on the
/// signature paths the configuration turns it on for.
/// </summary>
public class ClickwrapConsentService
{
    private readonly IOptions<ClickwrapConsentConfig> clickwrapConsentConfig;
    private readonly TermsOfUseRepository termsOfUseRepository;
    private readonly BlobStorage blobStorage;
    private readonly ExceptionBuilder exception;

    public ClickwrapConsentService(IOptions<ClickwrapConsentConfig> clickwrapConsentConfig, TermsOfUseRepository termsOfUseRepository, BlobStorage blobStorage, ExceptionBuilder exception)
    {
        this.clickwrapConsentConfig = clickwrapConsentConfig;
        this.termsOfUseRepository = termsOfUseRepository;
        this.blobStorage = blobStorage;
        this.exception = exception;
    }

    /// <summary>
    /// The consent a signature on this path records: where the settings ask for it, the signer must have agreed to the
    /// current terms version (none given: TermsOfUseUserNotConsented; another version: TermsOfUseVersionNotFound). It
    /// holds that version, when it was accepted and the SHA-256 of the terms' file. Null where no consent is asked or no
    /// terms are registered.
    /// </summary>
    public async Task<SignatureConsentModel> ResolveAndValidateAsync(Document doc, User user, bool isTicketContext, ClickwrapSigningPath signingPath, ClickwrapConsentModel request)
    {
        if (!clickwrapConsentConfig.Value.RequiresConsent(doc.SignatureType, signingPath))
            return null;

        var terms = await termsOfUseRepository.GetCurrentTermsVersionAsync();
        if (terms == null)
            return null;

        if (string.IsNullOrEmpty(request?.Version))
            throw exception.Api(ErrorCodes.TermsOfUseUserNotConsented);
        if (request.Version != terms.Id.ToString())
            throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);

        var termsContent = await blobStorage.GetAsync(BlobStorageFolders.TermsOfUse, terms.StorageId);
        return new SignatureConsentModel(request.Version, DateTimeOffset.Now, Convert.ToHexString(SHA256.HashData(termsContent)).ToLowerInvariant());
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
