using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Certificates;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Hsm;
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

    public CertificateService(AppDbContext dbContext, BlobStorage blobStorage, IHsmService hsmService, ExceptionBuilder exception,
        CertificateRepository certificateRepository, BusinessService businessService, IAmpliaService ampliaService,
        IOptions<AmpliaConfig> ampliaConfig, SignatureImageService signatureImageService, ModelConverter mc,
        IFlowActionTicketProvider flowActionTicketProvider, FlowActionRepository flowActionRepository, FlowActionService flowActionService)
    {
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
}
