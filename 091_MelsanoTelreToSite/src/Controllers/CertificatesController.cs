/*
 * Handles certificate upload, lookup by SHA-256 thumbprint, file download and one-off inspection.
 * Uploads go through the inherited BusinessService, which returns both a certificate entity with
 * an id and the parsed certificate object. Lookups and downloads read from PkiContext. Validation
 * is optional for both upload and open and uses a trust arbitrator tied to the request's security
 * context. Two ModelConverter fields are injected: mc serves upload and lookup, while
 * modelConverter serves OpenCertificate.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Certificate;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Melsano.Pki;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Controllers;

namespace Melsano.TelreTo.Site.Controllers
{
    [ApiController]
    [Route("api/certificates")]
    public class CertificatesController : BusinessController
    {
        private ModelConverter mc;
        private readonly SecurityContextService securityContextService;
        private readonly ModelConverter modelConverter;
        private TrustArbitratorProvider trustArbitratorProvider;
        private PkiContext pkiContext;

        public CertificatesController(Business.BusinessService businessService, ModelConverter mc,
            SecurityContextService securityContextService, ModelConverter modelConverter,
            TrustArbitratorProvider trustArbitratorProvider, PkiContext pkiContext)
            : base(businessService)
        {
            this.mc = mc;
            this.securityContextService = securityContextService;
            this.modelConverter = modelConverter;
            this.trustArbitratorProvider = trustArbitratorProvider;
            this.pkiContext = pkiContext;
        }

        [HttpPost]
        public async Task<UploadCertificateResponse> UploadCertificate(UploadCertificateRequest request)
        {
            try
            {
                var securityContext = await securityContextService.GetForRequestAsync(request.SecurityContextId);

                // sac stays null when Validate is false, and that null is what the business
                // service receives. The security context is still fetched because its
                // IgnoreRevocationStatusUnknown flag is passed either way.
                var sac = request.Validate
                    ? await this.trustArbitratorProvider.CreateFromSecurityContextAsync(securityContext)
                    : null;
                (var certificateEntity, var certificateObj) = await BusinessService.SubmitCertificateForSignatureAsync(
                    request.Certificate, securityContext.IgnoreRevocationStatusUnknown, sac);

                return new UploadCertificateResponse
                {
                    Success = true,
                    CertificateId = certificateEntity.Id,
                    Certificate = mc.ToModel(certificateObj),
                };
            }
            catch (CertificateValidationException ex)
            {
                // A validation failure becomes a normal response rather than an error. Success is
                // left unset, and the caller gets the validation results and the failing
                // certificate. Other exceptions propagate.
                return new UploadCertificateResponse
                {
                    ValidationResults = mc.ToModel(ex.ValidationResults),
                    Certificate = mc.ToModel(ex.Certificate),
                };
            }
        }

        [HttpGet("{thumbprintSha256}")]
        public async Task<CertificateFullModel> Get(string thumbprintSha256, bool fillPemEncoded, bool fillEncoded)
        {
            var certificateObj = await pkiContext.GetRequiredPKCertificateBySha256Async(thumbprintSha256);

            // The two flags decide which encodings are filled into the full model.
            return mc.ToFullModel(certificateObj, fillEncoded: fillEncoded, fillPemEncoded: fillPemEncoded);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{thumbprintSha256}/file")]
        public async Task<IActionResult> Download(string thumbprintSha256)
        {
            var certificateObj = await pkiContext.GetRequiredPKCertificateBySha256Async(thumbprintSha256);
            // The stored encoded bytes are sent as application/pkix-cert under a file name built
            // from the thumbprint, such as "{thumbprint}.cer".
            return File(certificateObj.EncodedValue, "application/pkix-cert", $"{thumbprintSha256}.cer");
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it is served at /Api/Certificates/Open
        /// rather than under api/certificates.
        /// </summary>
        [HttpPost("/Api/Certificates/Open")]
        public async Task<OpenCertificateResponse> OpenCertificate(OpenCertificateRequest request)
        {
            // The certificate is only decoded and converted; nothing is handed to the business
            // service, so opening does not submit it.
            var certObj = EngineUtil.DecodeExternalCertificate<ErrorCodesV2>(request.Certificate);

            var response = new OpenCertificateResponse()
            {
                Certificate = modelConverter.ToModel(certObj)
            };

            if (request.Validate)
            {
                var trustArbitrator = await securityContextService.GetTrustArbitratorForRequestAsync(request.SecurityContextId);
                // Unlike upload, validation results are returned here rather than thrown.
                // ValidationResults stays unset when Validate is false.
                var vr = certObj.Validate(trustArbitrator);
                response.ValidationResults = modelConverter.ToModel(vr);
            }

            return response;
        }
    }
}
