using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Certificates;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Pki.Issuer;
using Melsano.Cloudhub.ClientCore;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Site.Business.CloudCertificates;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Hsm;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Certificate = Melsano.Signer.Site.Entities.Certificate;
using UploadModel = Melsano.Signer.Api.UploadModel;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Certificates whose keys the HSM keeps: their content, their key under the user's PIN, their use count;
/// the certificates users (and administrators) register, their signature images, and the CA's (Amplia's)
/// attribute certificates and pending orders.
/// </summary>
public class CertificateService
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly IHsmService hsmService;
    private readonly ExceptionBuilder exception;
    private readonly CertificateRepository certificateRepository;
    private readonly BusinessService businessService;
    private readonly IAmpliaService ampliaService;
    private readonly IOptions<AmpliaConfig> ampliaConfig;
    private readonly SignatureImageService signatureImageService;
    private readonly ModelConverter mc;
    private readonly IFlowActionTicketProvider flowActionTicketProvider;
    private readonly FlowActionRepository flowActionRepository;
    private readonly FlowActionService flowActionService;
    private readonly IOptions<HsmConfig> hsmConfig;
    private readonly ElectronicSignatureCertificateService electronicSignatureCertificateService;
    private readonly CloudCertificateDiscoveryService cloudCertificateDiscoveryService;
    private readonly IOptions<TrustServicesConfig> trustServicesConfig;
    private readonly IOptions<CloudhubOptions> cloudhubConfig;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly SubscriptionService subscriptionService;

    public CertificateService(AppDbContext dbContext, BlobStorage blobStorage, IHsmService hsmService, ExceptionBuilder exception,
        CertificateRepository certificateRepository, BusinessService businessService, IAmpliaService ampliaService,
        IOptions<AmpliaConfig> ampliaConfig, SignatureImageService signatureImageService, ModelConverter mc,
        IFlowActionTicketProvider flowActionTicketProvider, FlowActionRepository flowActionRepository, FlowActionService flowActionService,
        IOptions<HsmConfig> hsmConfig, ElectronicSignatureCertificateService electronicSignatureCertificateService,
        CloudCertificateDiscoveryService cloudCertificateDiscoveryService, IOptions<TrustServicesConfig> trustServicesConfig,
        IOptions<CloudhubOptions> cloudhubConfig, IOptions<GeneralConfig> generalConfig, SubscriptionRepository subscriptionRepository,
        SubscriptionService subscriptionService)
    {
        this.hsmConfig = hsmConfig;
        this.electronicSignatureCertificateService = electronicSignatureCertificateService;
        this.cloudCertificateDiscoveryService = cloudCertificateDiscoveryService;
        this.trustServicesConfig = trustServicesConfig;
        this.cloudhubConfig = cloudhubConfig;
        this.generalConfig = generalConfig;
        this.subscriptionRepository = subscriptionRepository;
        this.subscriptionService = subscriptionService;
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.hsmService = hsmService;
        this.exception = exception;
        this.certificateRepository = certificateRepository;
        this.businessService = businessService;
        this.ampliaService = ampliaService;
        this.ampliaConfig = ampliaConfig;
        this.signatureImageService = signatureImageService;
        this.mc = mc;
        this.flowActionTicketProvider = flowActionTicketProvider;
        this.flowActionRepository = flowActionRepository;
        this.flowActionService = flowActionService;
    }

    /// <summary>
    /// The certificate's encoded content: kept in its row, else in the certificates blob folder.
    /// </summary>
    public async Task<byte[]> GetHsmCertificateContentAsync(Certificate certificate)
    {
        if (certificate.Content != null)
            return certificate.Content;
        if (string.IsNullOrEmpty(certificate.StorageId))
            throw exception.Api(ErrorCodes.E0090_CertificateIsNotHsm);
        return await blobStorage.GetAsync(BlobStorageFolders.Certificates, certificate.StorageId);
    }

    /// <summary>
    /// The certificate's HSM key, used under its HSM user and the PIN the signer gives.
    /// </summary>
    public IPrivateKey GetHsmPrivateKey(Certificate certificate, string pin)
        => new HsmPrivateKey(hsmService, new AuthenticationParameters { UserId = certificate.HsmUserId, Pin = pin }, new KeyParameters { KeyId = certificate.HsmKeyId });

    /// <summary>
    /// Counts one more signature with the certificate and when it was made.
    /// </summary>
    public async Task IncrementCertificateUseAsync(Guid certificateId)
    {
        var certificate = await dbContext.Certificates.FirstAsync(c => c.Id == certificateId);
        certificate.TotalUses++;
        certificate.LastUsedDate = DateTimeOffset.Now;
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Registers the uploaded certificate (its public part) for the user; one already known by its
    /// thumbprint is reused, and a user who has it already keeps their one link.
    /// </summary>
    public async Task<Certificate> CreateCertificateAsync(UploadModel upload, User user)
    {
        var pkCert = await decodeUploadAsync(upload);
        var existing = await certificateRepository.SelectByThumbprintUserAsync(Convert.ToBase64String(pkCert.ThumbprintSHA256), user);
        if (existing != null)
            return existing.Certificate;
        return await certificateRepository.CreateAsync(pkCert, user, CertificateSources.LegalAmplia);
    }

    /// <summary>
    /// Registers the uploaded certificate for the instance, tied to no user.
    /// </summary>
    public async Task<Certificate> AdminCreateCertificateAsync(UploadModel upload)
    {
        var pkCert = await decodeUploadAsync(upload);
        return await certificateRepository.CreateAsync(pkCert, null, CertificateSources.LegalAmplia);
    }

    private async Task<PKCertificate> decodeUploadAsync(UploadModel upload)
    {
        var content = await blobStorage.GetAsync(BlobStorageFolders.Uploads, upload.Id);
        return CertificateUtilities.DecodePKCertificateExternal(content, exception);
    }

    /// <summary>
    /// Removes the user's link to the certificate, with the image the user set for it; the
    /// certificate itself stays for the other users who have it.
    /// </summary>
    public async Task DeleteCertificateUserAsync(CertificateUser certificateUser)
    {
        if (certificateUser.SignatureImage != null)
            dbContext.SignatureImages.Remove(certificateUser.SignatureImage);
        dbContext.CertificateUsers.Remove(certificateUser);
        businessService.AddEvent(EventTypes.CertificateDeleted, certificateUser.Certificate);
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// The signature image for signing with the certificate of the given thumbprint: the one the user
    /// set for that certificate, else the user's (or the organization's) default image.
    /// </summary>
    public async Task<SignatureImageModel> GetSignatureImageInfoAsync(SignatureImageTicketRequest request, User user, Guid? subscriptionId = null)
    {
        var certificateUser = await certificateRepository.SelectByThumbprintUserAsync(request.CertificateThumbprint, user);
        if (certificateUser?.SignatureImage != null)
            return mc.ToModel(certificateUser.SignatureImage);
        return await signatureImageService.GetDefaultSignatureImageModelAsync(user, subscriptionId);
    }

    /// <summary>
    /// As above, for the user of the flow action the ticket names (who may not be signed in) and the
    /// document's organization.
    /// </summary>
    public async Task<SignatureImageModel> GetSignatureImageInfoAsync(SignatureImageTicketFromFlowActionTicketRequest request)
    {
        var ticketData = await flowActionTicketProvider.DecodeFlowActionTicketForFlowActionAsync(request.FlowActionTicket, null);
        var action = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId);
        var user = flowActionService.GetActionUser(action, ticketData.RuleUserId);
        return await GetSignatureImageInfoAsync(request, user, action.Document.SubscriptionId);
    }

    /// <summary>
    /// The attribute certificates the CA (Amplia) holds, valid ones only, when attribute certificates are on.
    /// </summary>
    public async Task<List<CertificateSummary2>> GetAttributeCertificatesAsync()
    {
        if (!ampliaConfig.Value.EnableAttributeCertificate)
            throw exception.Api(ErrorCodes.FeatureDisabled);
        var response = await ampliaService.ListCertificatesAsync(new PaginatedSearchParams(), validOnly: true);
        return response.Items.ToList();
    }

    /// <summary>
    /// The CA orders pending for the signed-in user (by the user's sign-in subject).
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListCAPendingOrdersAsync(PaginatedSearchParams searchParams)
        => await ampliaService.ListOrdersPendingForUserAsync(businessService.UserAgent().Subject, searchParams: searchParams);

    public async Task<Amplia.Client.Order> GetCAOrderAsync(Guid orderId)
        => await ampliaService.GetOrderAsync(orderId);

    /// <summary>
    /// What a certificate signature can use besides the browser's certificates: the cloud certificate
    /// providers (trust services or Cloudhub) found for the signer, with the session their authorization
    /// comes back to (the TSP sign requests' code and state). The signer is the ticket's participant, else
    /// the signed-in user; a reusable session is offered where the document's (or the given) organization
    /// allows cloud signature sessions.
    /// </summary>
    public async Task<CertificateOptionsResponse> GetOptionsAsync(TrustServiceSessionTypes? tspSessionType, string accessTicket = null, Guid? flowActionId = null,
        bool wantsReusableSession = false, Guid? organizationId = null)
    {
        var response = new CertificateOptionsResponse();
        if (!(trustServicesConfig.Value.Enabled && trustServicesConfig.Value.DiscoveryEnabled) && !cloudhubConfig.Value.IsCloudhubEnabled())
            return response;

        User user;
        FlowAction action = null;
        if (!string.IsNullOrEmpty(accessTicket))
        {
            var ticketData = await flowActionTicketProvider.DecodeFlowActionTicketForFlowActionAsync(accessTicket, null);
            action = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId);
            user = flowActionService.GetActionUser(action, ticketData.RuleUserId);
        }
        else
        {
            user = businessService.UserAgent();
            if (flowActionId.HasValue)
                action = await flowActionRepository.SelectByIdAsync(flowActionId.Value);
        }

        var sessionType = tspSessionType ?? TrustServiceSessionTypes.SingleSignature;
        TimeSpan? lifetime = null;
        var subscriptionId = action?.Document?.SubscriptionId ?? organizationId;
        if (wantsReusableSession && subscriptionId.HasValue)
        {
            var subscription = await subscriptionRepository.SelectByIdAsync(subscriptionId.Value);
            if (subscriptionService.CheckCloudSignatureSessionEnabled(subscription))
            {
                sessionType = TrustServiceSessionTypes.SignatureSession;
                lifetime = TimeSpan.FromMinutes(subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription));
            }
        }

        IdentifierDto identifier = null;
        if (user != null && !(action != null ? user.TryGetIdentifierForFlowAction(action, IdentifierTypes.Cpf, out identifier) : user.TryGetIdentifierDtoOfType(IdentifierTypes.Cpf, out identifier)))
            identifier = null;

        var sessionId = Guid.NewGuid().ToString();
        var discovery = await cloudCertificateDiscoveryService.DiscoverAsync(new DiscoverCloudCertificatesCommand
        {
            SessionId = sessionId,
            Identifier = identifier?.Value,
            IdentifierIsCompany = identifier?.Type == IdentifierTypes.Cnpj,
            IdentifierType = identifier?.Type,
            RedirectUrl = new Uri(new Uri(generalConfig.Value.SiteUrl), "/tsp-callback").ToString(),
            SessionType = sessionType,
            SessionLifetime = lifetime,
        });
        response.TspSession = new TspSessionModel
        {
            SessionId = sessionId,
            Services = discovery.Services,
            ViaCloudhub = discovery.Source == CloudCertificateSources.Cloudhub,
        };
        return response;
    }

    /// <summary>
    /// Issues the signed-in user a certificate from the site's local CA (HsmConfig.EnableLocalCA) for a new
    /// key in the HSM under the PIN given: the user's HSM account and key are created, and the site's own
    /// certificate (the one electronic signatures are sealed with) signs the key's CSR.
    /// </summary>
    public async Task<Certificate> IssueLocalCAHsmCertificateAsync(IssueLocalCAHsmCertificateRequest request)
    {
        if (!hsmConfig.Value.Enabled || !hsmConfig.Value.EnableLocalCA)
            throw exception.Api(ErrorCodes.HsmNotEnabled);

        var user = businessService.UserAgent();
        var authParams = await hsmService.CreateUserAsync(user, request.Pin);
        var keyPair = await hsmService.GenerateRsaKeyPairAsync(authParams, 2048);

        var generator = new PKCertificateGenerator
        {
            Issuer = await electronicSignatureCertificateService.GetCertificateAsync(),
            Csr = keyPair.Csr.GetPemEncoded(),
            SubjectName = NameGenerator.GenerateWithCommonNameOnly(user.Name),
            SignatureAlgorithm = SignatureAlgorithm.SHA256WithRSA,
        };
        generator.SetStartAndEndValidityFromNow(TimeSpan.FromDays(365));
        var pkCert = generator.GenerateCertificate();

        return await certificateRepository.CreateAsync(pkCert, user, CertificateSources.LocalCA, keyPair.KeyParameters.KeyId, authParams.UserId);
    }

    /// <summary>
    /// Registers for the signed-in user the certificates an HSM account holds (with their keys), under the
    /// account and PIN given.
    /// </summary>
    public async Task<List<ImportHsmCertificateResult>> ImportHsmCertificatesAsync(ImportHsmCertificatesRequest request)
    {
        var user = businessService.UserAgent();
        var hsmCertificates = await hsmService.GetCertificatesAsync(new AuthenticationParameters { UserId = request.UserId, Pin = request.Pin });

        var results = new List<ImportHsmCertificateResult>();
        foreach (var hsmCertificate in hsmCertificates)
        {
            var existing = await certificateRepository.SelectByThumbprintUserAsync(Convert.ToBase64String(hsmCertificate.Certificate.ThumbprintSHA256), user);
            var certificate = existing?.Certificate
                ?? await certificateRepository.CreateAsync(hsmCertificate.Certificate, user, CertificateSources.LegalAmplia, hsmCertificate.KeyParameters.KeyId, request.UserId);
            results.Add(new ImportHsmCertificateResult { Certificate = mc.ToModel(certificate) });
        }
        return results;
    }

    /// <summary>
    /// Issues the user's pending CA (Amplia) order for a new key in the HSM under the PIN given: the user's
    /// HSM account and key are created and the CA issues the certificate for the key's CSR.
    /// </summary>
    public async Task<Certificate> IssueCACertificateAsync(IssueCACertificateRequest request)
    {
        var user = businessService.UserAgent();
        var authParams = await hsmService.CreateUserAsync(user, request.Pin);
        var keyPair = await hsmService.GenerateRsaKeyPairAsync(authParams, 2048);

        var issued = await ampliaService.IssueCertificateAsync(request.OrderId, keyPair.Csr.GetPemEncoded(), Amplia.Api.KeyMedia.Hsm);

        return await certificateRepository.CreateAsync(issued, user, keyPair.KeyParameters.KeyId, authParams.UserId);
    }
}
