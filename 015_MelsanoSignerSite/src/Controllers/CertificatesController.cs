/*
 * Serves api/certificates for the caller's certificates and HSM certificates, certificate options,
 * attribute certificates, creating, importing and issuing certificates, CA orders, and signature
 * images tied to a certificate. Per-user actions look a certificate up by id together with
 * BusinessService.UserAgent(), and deletes and image changes act on that result. Two actions allow
 * anonymous callers and take a ticket instead. The signature image download is authorized by
 * access ticket.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Pki.BrazilTrustServices;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/certificates")]
    public class CertificatesController : BusinessController
    {
        private readonly CertificateRepository certificateRepository;
        private readonly CertificateService certificateService;
        private readonly IAuthorizationService authService;
        private readonly SignatureImageRepository signatureImageRepository;
        private readonly SignatureImageService signatureImageService;
        private readonly ModelConverter mc;
        private readonly FileValidatorService fileValidatorService;

        public CertificatesController(BusinessService businessService,
                                      CertificateRepository certificateRepository,
                                      CertificateService certificateService,
                                      IAuthorizationService authService,
                                      SignatureImageRepository signatureImageRepository,
                                      SignatureImageService signatureImageService,
                                      ModelConverter mc,
                                      FileValidatorService fileValidatorService) : base(businessService)
        {
            this.certificateRepository = certificateRepository;
            this.certificateService = certificateService;
            this.authService = authService;
            this.signatureImageRepository = signatureImageRepository;
            this.signatureImageService = signatureImageService;
            this.mc = mc;
            this.fileValidatorService = fileValidatorService;
        }

        /// <summary>
        /// Only certificates of the current user agent are selected. ConvertAll maps each one, so
        /// the response keeps the repository's order and count.
        /// </summary>
        [HttpGet]
        public async Task<List<CertificateModel>> List()
        {
            var certificates = await certificateRepository.SelectByUserAsync(BusinessService.UserAgent());

            return certificates.ConvertAll(c =>
            {
                return mc.ToModel(c);
            });
        }

        /// <summary>
        /// The lookup takes both the id and the current user agent. The certificate user it
        /// returns, not a bare certificate, is what the service deletes.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task Delete(Guid id)
        {
            var certificateUser = await certificateRepository.SelectByIdUserAsync(id, BusinessService.UserAgent());
            await certificateService.DeleteCertificateUserAsync(certificateUser);
        }

        /// <summary>
        /// Unlike List, this uses the HSM, not-expired selection for the current user agent.
        /// </summary>
        [HttpGet("hsm")]
        public async Task<List<CertificateModel>> ListHsm()
        {
            var certificates = await certificateRepository.SelectByUserHsmNotExpiredAsync(BusinessService.UserAgent());

            return certificates.ConvertAll(c =>
            {
                return mc.ToModel(c);
            });
        }

        /// <summary>
        /// Authenticated overload of GetOptions; the two are told apart by route. The access ticket
        /// argument is passed as null, and the other values come from the query string.
        /// </summary>
        [HttpGet("options")]
        public async Task<CertificateOptionsResponse> GetOptions(TrustServiceSessionTypes? tspSessionType = null, Guid? flowActionId = null, bool wantsReusableSession = false, Guid? organizationId = null)
        {
            return await certificateService.GetOptionsAsync(tspSessionType, null, flowActionId, wantsReusableSession, organizationId);
        }


        /// <summary>
        /// Anonymous overload: the ticket from the query takes the place of a signed-in user.
        /// flowActionId is not passed and organizationId is fixed to null. Named arguments bind
        /// each value to the right parameter without depending on positions.
        /// </summary>
        [HttpGet("options-public")]
        [AllowAnonymous]
        public async Task<CertificateOptionsResponse> GetOptions(string ticket, TrustServiceSessionTypes? tspSessionType = null, bool wantsReusableSession = false)
        {
            return await certificateService.GetOptionsAsync(tspSessionType, accessTicket: ticket, wantsReusableSession: wantsReusableSession, organizationId: null);
        }

        /// <summary>
        /// The leading slash makes this route absolute. It answers /api/attribute-certificates, not
        /// a path under api/certificates.
        /// </summary>
        [HttpGet("/api/attribute-certificates")]
        public async Task<List<AttributeCertificateModel>> ListAttributeCertificates()
        {
            var certificates = await certificateService.GetAttributeCertificatesAsync();

            return certificates.ConvertAll(c =>
            {
                return mc.ToModel(c);
            });
        }

        /// <summary>
        /// Only request.Certificate goes to the service, together with the current user agent.
        /// </summary>
        [HttpPost]
        public async Task<CertificateModel> Post(CreateCertificateRequest request)
        {
            var result = await certificateService.CreateCertificateAsync(request.Certificate, BusinessService.UserAgent());

            return mc.ToModel(result);
        }

        [HttpPost("hsm")]
        public async Task<CertificateModel> IssueLocalCAHsmCertificate(IssueLocalCAHsmCertificateRequest request)
        {
            var result = await certificateService.IssueLocalCAHsmCertificateAsync(request);

            return mc.ToModel(result);
        }

        /// <summary>
        /// The service's per-certificate import results are returned as they are.
        /// </summary>
        [HttpPost("hsm/import")]
        public async Task<List<ImportHsmCertificateResult>> ImportHsm(ImportHsmCertificatesRequest request)
        {
            var result = await certificateService.ImportHsmCertificatesAsync(request);

            return result;
        }

        /// <summary>
        /// The page is rebuilt: items are mapped one by one and TotalCount is carried over, so
        /// paging metadata matches the underlying search.
        /// </summary>
        [HttpGet("ca/orders/pending")]
        public async Task<PaginatedSearchResponse<CAOrderSummary>> ListCAPendingOrders([FromQuery] PaginatedSearchParams searchParams)
        {
            var response = await certificateService.ListCAPendingOrdersAsync(searchParams);

            return new PaginatedSearchResponse<CAOrderSummary>(response.Items.Select(i => mc.ToModel(i)), response.TotalCount);
        }

        [HttpGet("ca/orders/{orderId}")]
        public async Task<CAOrderModel> GetCAOrder(Guid orderId)
        {
            var order = await certificateService.GetCAOrderAsync(orderId);

            return mc.ToModel(order);
        }

        [HttpPost("ca/certificate")]
        public async Task<CertificateModel> IssueCACertificate(IssueCACertificateRequest request)
        {
            var result = await certificateService.IssueCACertificateAsync(request);

            return mc.ToModel(result);
        }

        [HttpPost("signature-image/info")]
        public async Task<SignatureImageModel> CertificateSignatureImageInfo(SignatureImageTicketRequest request)
        {
            // The authenticated path passes the current user agent; the ticket-based action below
            // calls the service without one.
            var result = await certificateService.GetSignatureImageInfoAsync(request, BusinessService.UserAgent());

            return result;
        }

        /// <summary>
        /// Anonymous: the flow action ticket carried in the request stands in for a signed-in user.
        /// </summary>
        [HttpPost("signature-image/info-ticket")]
        [AllowAnonymous]
        public async Task<SignatureImageModel> CertificateSignatureImageInfoFromFlowActionTicket(SignatureImageTicketFromFlowActionTicketRequest request)
        {
            var result = await certificateService.GetSignatureImageInfoAsync(request);

            return result;
        }

        /// <summary>
        /// Authorized by access ticket instead of user identity. The repository call gets true as
        /// its second argument. The image bytes and MIME type from the service go straight into the
        /// response, with no download name.
        /// </summary>
        [HttpGet("signature-image/{id}")]
        [AuthorizeByAccessTicket]
        public async Task<IActionResult> GetSignatureImage(Guid id)
        {
            var signatureImage = await signatureImageRepository.SelectByIdAsync(id, true);
            var (bytes, mimeType) = await signatureImageService.GetImageAsync(signatureImage);

            return File(bytes, mimeType);
        }

        [HttpPut("{id}/signature-image")]
        public async Task<SignatureImageModel> UpdateSignatureImage(Guid id, SignatureImageUpdateRequest request)
        {
            // The MIME type is checked only when one is given; a null or empty MimeType skips the
            // check. The check runs before any lookup or update.
            if (!string.IsNullOrEmpty(request.MimeType))
            {
                fileValidatorService.EnsureValidImage("MimeType", request.MimeType);
            }

            var user = BusinessService.UserAgent();
            var certificateUser = await certificateRepository.SelectByIdUserAsync(id, user);

            // The update acts on the certificate user found by id plus current user agent.
            await signatureImageService.UpdateCertificateImageAsync(certificateUser, request, user);

            // The certificate user's SignatureImage is read after the update. If none is set, the
            // response body is null.
            return certificateUser.SignatureImage != null ? mc.ToModel(certificateUser.SignatureImage) : null;
        }

        /// <summary>
        /// Uses the same id-plus-user lookup as Delete. The image removal acts on that certificate
        /// user.
        /// </summary>
        [HttpDelete("{id}/signature-image")]
        public async Task DeleteSignatureImage(Guid id)
        {
            var certificateUser = await certificateRepository.SelectByIdUserAsync(id, BusinessService.UserAgent());
            await signatureImageService.DeleteCertificateImageAsync(certificateUser);
        }
    }
}
