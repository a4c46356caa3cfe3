/*
 * Exposes HTTP endpoints for issuing, reading, downloading, listing, approving and revoking
 * certificates, and passes the actual work to BusinessService. Most actions first load the order,
 * certificate or CA they act on, check the caller's permission against it with
 * RequirePermissionAsync, and only then call the business layer. Agreement-based issuance takes
 * two requests. StartAgreementSignature encrypts the original request and the signature session
 * into a token that the client holds, and CompleteAgreementSignature decrypts that token to finish
 * issuance. Version 1 endpoints build models through ModelConverter, while v2 endpoints get them
 * from BusinessService. A generic abstract controller with format-specific subclasses serves typed
 * models under per-format routes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Controllers
{
    /// <summary>
    /// Actions carry either a relative route under api/certificates or an absolute route beginning
    /// with a slash, which ignores this prefix.
    /// </summary>
    [DocumentedApi]
    [Route("api/certificates")]
    public class CertificatesController : BusinessController
    {
        private readonly ILogger<CertificatesController> logger;
        private readonly Business.BusinessService businessService;
        private readonly Services.BlobStorage blobStorage;
        private readonly IAuthorizationService auth;
        private readonly IDownloadLinkProvider downloadLinkProvider;
        private readonly ICertificateFormatterProvider certificateFormatterProvider;
        private readonly ModelConverter modelConverter;
        private readonly IStringLocalizer<CertificatesController> stringLocalizer;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IDataProtector dataProtector;

        public CertificatesController(
            ILogger<CertificatesController> logger,
            Business.BusinessService businessService,
            Services.BlobStorage blobStorage,
            IAuthorizationService auth,
            IDownloadLinkProvider downloadLinkProvider,
            ICertificateFormatterProvider certificateFormatterProvider,
            ModelConverter modelConverter,
            IDataProtectionProvider dataProtectionProvider,
            IStringLocalizer<CertificatesController> stringLocalizer,
            IOptions<GeneralConfig> generalConfig
        ) : base(businessService)
        {
            this.logger = logger;
            this.businessService = businessService;
            this.blobStorage = blobStorage;
            this.auth = auth;
            this.downloadLinkProvider = downloadLinkProvider;
            this.certificateFormatterProvider = certificateFormatterProvider;
            this.modelConverter = modelConverter;
            this.stringLocalizer = stringLocalizer;
            this.generalConfig = generalConfig;
            // The purpose string is the controller's full type name, so only a protector created
            // with the same purpose can read the agreement session tokens. Renaming or moving the
            // class makes any tokens already handed out unreadable.
            this.dataProtector = dataProtectionProvider.CreateProtector(typeof(CertificatesController).FullName);
        }

        /// <summary>
        /// Version 1 issuance from a client-supplied CSR. The model is built from both the stored
        /// entity and the PKI certificate returned by issuance, with content filled in.
        /// </summary>
        [HttpPost]
        public async Task<CertificateModel> Issue([FromBody] IssueCertificateRequest request)
        {
            var order = await this.businessService.GetOrderAsync(request.OrderId);
            // The permission is checked against the order before anything is issued, using the
            // combined AccessOrders and IssueCertificates flags.
            await this.auth.RequirePermissionAsync(this.User, order, Api.Permissions.AccessOrders | Api.Permissions.IssueCertificates);

            // The two trailing nulls are the signature session and the signature.
            // CompleteAgreementSignature supplies real values here, while direct issuance passes
            // neither.
            var (cert, pkiCert) = await this.businessService.IssueCertificateAsync(order, request.Csr, request.KeyMedia, request.KeyId, null, null);
            
            var model = this.modelConverter.ToModel(cert, pkiCert, true);

            return model;
        }

        /// <summary>
        /// Issues the same way as Issue but returns the v2 model from BusinessService. The decoded
        /// PKI certificate is not used here.
        /// </summary>
        [HttpPost("/api/v2/certificates")]
        public async Task<CertificateModel2> Issue2([FromBody] IssueCertificateRequest request)
        {
            var order = await this.businessService.GetOrderAsync(request.OrderId);
            await this.auth.RequirePermissionAsync(this.User, order, Api.Permissions.AccessOrders | Api.Permissions.IssueCertificates);

            var (cert, pkiCert) = await this.businessService.IssueCertificateAsync(order, request.Csr, request.KeyMedia, request.KeyId, null, null);

            var model = await this.businessService.GetModelAsync(cert, true);
            
            return model;
        }

        /// <summary>
        /// Maps the PKCS#12 request onto the software-issuance helper, always asking for model
        /// content. It then renames the helper's Pkcs12Der output to PfxContent in the response.
        /// </summary>
        [HttpPost("pkcs12")]
        public async Task<IssuePkcs12CertificateResponse> IssuePkcs12([FromBody] IssuePkcs12CertificateRequest request)
        {
            var response = await issueSoftwareAsync(new IssueSoftwareCertificateRequest { 
                OrderId = request.OrderId,
                KeySize = request.KeySize,
                Password = request.Password
            }, fillModelContent: true);

            return new IssuePkcs12CertificateResponse
            {
                Model = response.Model,
                PfxContent = response.Pkcs12Der
            };
        }

        /// <summary>
        /// Uses the helper's default, so the returned model's content is not filled.
        /// </summary>
        [HttpPost("software")]
        public Task<IssueSoftwareCertificateResponse> IssueSoftware([FromBody] IssueSoftwareCertificateRequest request)
        {
            return issueSoftwareAsync(request);
        }

        /// <summary>
        /// Shared by both software-issuance endpoints: the key pair is generated on the server and
        /// protected with the request's password and key size.
        /// </summary>
        private async Task<IssueSoftwareCertificateResponse> issueSoftwareAsync(IssueSoftwareCertificateRequest request, bool fillModelContent = false)
        {
            var order = await this.businessService.GetOrderAsync(request.OrderId);

            // The permission check comes before the kind check, so a caller without rights gets a
            // permission failure rather than learning the order's kind.
            await this.auth.RequirePermissionAsync(this.User, order, Api.Permissions.AccessOrders | Api.Permissions.IssueCertificates);

            // Only orders of kind PublicKey are accepted. Any other kind ends the request with an
            // InvalidOperation ApiException before issuance starts.
            if (order.Kind != CertificateKinds.PublicKey)
            {
                throw new ApiException(ErrorCodes.InvalidOperation, "Only PublicKey certificates can be issued with this action");
            }

            return await this.businessService.IssueSoftwareCertificateAsync(order, request.Password, request.KeySize, fillModelContent);
        }

        /// <summary>
        /// Carries the state between starting and completing an agreement signature. It travels as
        /// Newtonsoft JSON inside the protected token, so its properties must stay publicly
        /// settable for deserialization to restore them.
        /// </summary>
        private class AgreementSignatureSession
        {
            public IssueCertificateRequest IssueRequest { get; set; }
            public DocumentSignatureSession SignatureSession { get; set; }
        }

        /// <summary>
        /// First of two steps. It prepares the agreement document for the client to sign and
        /// returns both a download URL for it and an opaque session token.
        /// </summary>
        [HttpPost("agreement-request")]
        public async Task<StartAgreementSignatureResponse> StartAgreementSignature([FromBody] IssueCertificateRequest request)
        {
            var order = await this.businessService.GetOrderAsync(request.OrderId);
            await this.auth.RequirePermissionAsync(this.User, order, Api.Permissions.AccessOrders | Api.Permissions.IssueCertificates);

            var (session, model) = await this.businessService.StartAgreementSignatureAsync(order, request.Csr, request.KeyMedia);
            // This assumes the download-link provider returns a JsonResult whose Value is the link
            // string, and pulls that string out to place it in the model.
            model.Url = (downloadLinkProvider.GetDownloadLink($"/api/to-sign-agreements/{session.BlobId}") as JsonResult).Value as string;

            // The whole original request is kept, so that the CSR, key media and key id need not
            // be sent again in the second step.
            var agreementSignatureSession = new AgreementSignatureSession()
            {
                IssueRequest = request,
                SignatureSession = session
            };

            // The token is the protected JSON. The client must send it back unchanged in
            // CompleteAgreementSignature, and the server keeps no copy of it.
            var response = new StartAgreementSignatureResponse()
            {
                Session = dataProtector.Protect(JsonConvert.SerializeObject(agreementSignatureSession)),
                Model = model
            };

            return response;
        }

        /// <summary>
        /// Second step: rebuilds the session from the token, checks permissions again, and issues
        /// using the stored request together with the client's signature.
        /// </summary>
        [HttpPost("signed-agreement")]
        public async Task<CertificateModel2> CompleteAgreementSignature([FromBody] CompleteAgreementSignatureRequest request)
        {
            AgreementSignatureSession session;
            try
            {
                // Unprotect throws CryptographicException for tokens that were tampered with, made
                // by another protector, or otherwise unreadable. Only that exception is turned
                // into an InvalidAgreementIssueSession error, and others propagate as they are.
                session = JsonConvert.DeserializeObject<AgreementSignatureSession>(dataProtector.Unprotect(request.Session));
            }
            catch (CryptographicException ex)
            {
                throw new ApiException(ErrorCodes.InvalidAgreementIssueSession, "Invalid agreement issue session", null, ex);
            }

            // The order id comes from the token, not from the request body. The permission check
            // is repeated for whoever makes this second call.
            var order = await this.businessService.GetOrderAsync(session.IssueRequest.OrderId);
            await this.auth.RequirePermissionAsync(this.User, order, Api.Permissions.AccessOrders | Api.Permissions.IssueCertificates);

            // Unlike Issue, this passes the stored signature session and the submitted signature,
            // so issuance is tied to the agreement that was prepared.
            var (cert, _) = await this.businessService.IssueCertificateAsync(order, session.IssueRequest.Csr, session.IssueRequest.KeyMedia, session.IssueRequest.KeyId, session.SignatureSession, request.Signature);
            
            var model = await this.businessService.GetModelAsync(cert, true);

            return model;
        }

        /// <summary>
        /// Version 1 read: loads the stored certificate bytes from blob storage by entity id and
        /// decodes them according to the entity's kind. The fillContent flag decides whether the
        /// content is included in the model.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<CertificateModel> Get(Guid id, bool fillContent = false)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, cert, Api.Permissions.AccessCertificates);

            var buffer = await this.blobStorage.GetAsync(BlobStorageFolders.Certificates, cert.Id.ToString());
            var pkiCert = Util.DecodeCertificate(buffer, cert.Kind);
            return this.modelConverter.ToModel(cert, pkiCert, fillContent);
        }

        /// <summary>
        /// Version 2 read. Model building, including whether content is filled, is left to
        /// BusinessService.
        /// </summary>
        [HttpGet("/api/v2/certificates/{id}")]
        public async Task<CertificateModel2> Get2(Guid id, bool fillContent = false)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, cert, Api.Permissions.AccessCertificates);

            return await this.businessService.GetModelAsync(cert, fillContent);
        }

        /// <summary>
        /// The permission check is done here because GetContent, which this link points to, is
        /// guarded only by an access ticket.
        /// </summary>
        [HttpGet]
        [Route("{id}/content-link")]
        public async Task<IActionResult> GetContentDownloadLink(Guid id)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, cert, Api.Permissions.AccessCertificates);
            return downloadLinkProvider.GetDownloadLink($"/api/certificates/{id}/content");
        }

        /// <summary>
        /// No RequirePermissionAsync call here. Access depends on the AuthorizeByAccessTicket
        /// attribute, which pairs with the link issued by GetContentDownloadLink.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet]
        [Route("{id}/content")]
        public async Task<IActionResult> GetContent(Guid id)
        {
            var certEntity = await this.businessService.GetCertificateAsync(id);

            var certBuffer = await this.blobStorage.GetAsync(BlobStorageFolders.Certificates, certEntity.Id.ToString());
            // The bytes are decoded only to derive the file name and content type. The response
            // body is the raw stored buffer.
            var pkiCert = Util.DecodeCertificate(certBuffer, certEntity.Kind);
            var fileName = Util.GetCertificateFileName(pkiCert);
            var contentType = Util.GetCertificateContentType(pkiCert);
            
            return this.File(certBuffer, contentType, fileName);
        }

        /// <summary>
        /// When absoluteUrl is true, the relative link is resolved against the configured site URI.
        /// Otherwise the provider's result is returned as is.
        /// </summary>
        [HttpGet]
        [Route("{id}/signed-agreement-link")]
        public async Task<IActionResult> GetSignedAgreementLink(Guid id, bool absoluteUrl = false)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, cert, Api.Permissions.AccessCertificates);
            var downloadLink = this.downloadLinkProvider.GetDownloadLink($"/api/signed-agreements/{cert.Id}");
            if (absoluteUrl)
            {
                var relativeUriString = (downloadLink as JsonResult).Value as string;
                // With Uri(base, relative), a relative string starting with a slash replaces the
                // whole path of the site URI rather than being appended to it.
                return new JsonResult(new Uri(generalConfig.Value.GetSiteUri(), relativeUriString).AbsoluteUri);
            }
            else
            {
                return downloadLink;
            }
        }

        /// <summary>
        /// Reached through the link from GetSignedAgreementLink. It has no explicit permission
        /// check and relies on the access ticket.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet]
        [Route("/api/signed-agreements/{id}")]
        public async Task<IActionResult> GetSignedAgreement(Guid id)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            // The whole zip package is built in memory before it is sent.
            var buffer = new MemoryStream();
            await this.businessService.GenerateSignedAgreementPackageAsync(buffer, cert);

            // The stream must be rewound after writing. Otherwise the file result would start
            // reading at the end and send an empty body.
            buffer.Seek(0, SeekOrigin.Begin);
            // The download file name comes from the localized SignedAgreementFileName resource, so
            // it follows the request culture.
            return this.File(buffer, "application/zip", $"{stringLocalizer["SignedAgreementFileName"]}.zip");
        }

        /// <summary>
        /// Revoking requires both AccessCertificates and RevokeCertificates on the certificate.
        /// </summary>
        [HttpDelete]
        [Route("{id}")]
        public async Task Revoke(Guid id)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, cert, Api.Permissions.AccessCertificates | Api.Permissions.RevokeCertificates);

            await this.businessService.RevokeCertificateAsync(cert);
        }

        /// <summary>
        /// Permission is enforced by the attribute instead of an entity check. The v1 listing
        /// always passes false for valid-only filtering.
        /// </summary>
        [HttpGet]
        [RequirePermission(Api.Permissions.AccessCertificates, allowPartialOperation: false)]
        public async Task<PaginatedSearchResponse<CertificateSummary>> List(PaginatedSearchParams searchParams)
        {
            logger.LogDebug("Listing certificates -- subscription: {Subscription}", this.RequestSubscription);

            logger.LogTrace(searchParams);

            var paginatedSearchResponse = await this.businessService.GetCertificatesAsync(searchParams, false);

            logger.LogTrace("Certificate list yielded {ItemCount} items with total count {TotalCount}", paginatedSearchResponse.Items.Count(), paginatedSearchResponse.TotalCount);

            // Each page item is converted to a v1 summary, while the paging data is kept.
            return paginatedSearchResponse.Convert(c => this.modelConverter.ToSummary(c));
        }

        [HttpGet("/api/v2/certificates")]
        [RequirePermission(Api.Permissions.AccessCertificates, allowPartialOperation: false)]
        public async Task<PaginatedSearchResponse<CertificateSummary2>> List2(PaginatedSearchParams searchParams, bool validOnly = false)
        {
            // The doubled braces inside the interpolated string produce literal {Subscription} and
            // {ValidOnly} placeholders, so the logger still receives a structured template.
            logger.LogDebug($"Listing certificates (v2) -- subscription: {{Subscription}}, validOnly: {{ValidOnly}}", this.RequestSubscription, validOnly);

            logger.LogTrace(searchParams);

            var paginatedSearchResponse = await this.businessService.GetCertificatesAsync(searchParams, validOnly);

            logger.LogTrace("Certificate list (v2) yielded {ItemCount} items with total count {TotalCount}", paginatedSearchResponse.Items.Count(), paginatedSearchResponse.TotalCount);

            return paginatedSearchResponse.Convert(c => this.modelConverter.ToSummary2(c));
        }

        /// <summary>
        /// Lists the certificates issued by one CA. The permission is checked against the
        /// subscription specifier on the CA's key, because no certificate entity is loaded here.
        /// </summary>
        [HttpGet]
        [Route("/api/cas/{caId}/certificates")]
        public async Task<PaginatedSearchResponse<CertificateSummary2>> ListFromCA(Guid caId, PaginatedSearchParams searchParams)
        {
            var ca = await this.businessService.GetCAAsync(caId);
            await this.auth.RequirePermissionAsync(this.User, ca.Key.SubscriptionSpecifier, Api.Permissions.AccessCertificates);

            var paginatedSearchResponse = await this.businessService.GetCertificatesFromCAAsync(ca, searchParams);
            return paginatedSearchResponse.Convert(c => this.modelConverter.ToSummary2(c));
        }

        /// <summary>
        /// Approval requires ManageCertificates on the certificate. The approval itself is done by
        /// BusinessService.
        /// </summary>
        [HttpPost("{id}/approval")]
        public async Task ApproveCertificate(Guid id)
        {
            var certificate = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, certificate, Api.Permissions.ManageCertificates);

            await this.businessService.ApproveCertificateAsync(certificate);
        }
    }

    /// <summary>
    /// Base for the per-format controllers. Each subclass fixes TParameters and the route, so Get
    /// returns models whose parameters are typed for that format.
    /// </summary>
    [DocumentedApi]
    public abstract class TypedCertificatesController<TParameters> : BusinessController where TParameters : CertificateParameters
    {
        private readonly Business.BusinessService businessService;
        private readonly IAuthorizationService auth;
        private readonly ICertificateFormatterProvider certificateFormatterProvider;
        private readonly BlobStorage blobStorage;

        /// <summary>
        /// Read from the runtime subclass. A subclass without CertificateFormatAttribute would make
        /// this property throw, because GetCustomAttribute then returns null.
        /// </summary>
        protected CertificateFormats Format => this.GetType().GetCustomAttribute<Classes.CertificateFormatAttribute>().Format;
        
        public TypedCertificatesController(
            Business.BusinessService businessService,
            IAuthorizationService auth,
            ICertificateFormatterProvider certificateFormatterProvider,
            BlobStorage blobStorage) : base(businessService)
        {
            this.businessService = businessService;
            this.auth = auth;
            this.certificateFormatterProvider = certificateFormatterProvider;
            this.blobStorage = blobStorage;
        }

        /// <summary>
        /// The route is relative, so it joins each subclass's absolute route, for example giving a
        /// {id} path under /api/certificates/ssl.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<CertificateModel2<TParameters>> Get(Guid id, bool fillContent =false)
        {
            var cert = await this.businessService.GetCertificateAsync(id);
            await this.auth.RequirePermissionAsync(this.User, cert, Api.Permissions.AccessCertificates);

            return await this.businessService.GetModelAsync<TParameters>(cert, fillContent);
        }
    }

    /// <summary>
    /// Each subclass only binds a parameter type, a format attribute and a route. Its constructor
    /// passes every dependency to the base unchanged.
    /// </summary>
    [CertificateFormat(CertificateFormats.PkiBrazil)]
    [Route("/api/certificates/pki-brazil")]
    public class PkiBrazilCertificatesController : TypedCertificatesController<PkiBrazilCertificateParameters>
    {
        public PkiBrazilCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
        {
        }
    }

    [CertificateFormat(CertificateFormats.Ssl)]
    [Route("/api/certificates/ssl")]
    public class SslCertificatesController : TypedCertificatesController<SslCertificateParameters>
    {
        public SslCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
        {
        }
    }

    [CertificateFormat(CertificateFormats.Daltalin)]
    [Route("/api/certificates/daltalin")]
    public class DaltalinCertificatesController : TypedCertificatesController<DaltalinCertificateParameters>
    {
        public DaltalinCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
        {
        }
    }

    [CertificateFormat(CertificateFormats.DaltalinCA)]
    [Route("/api/certificates/daltalin-ca")]
    public class DaltalinCACertificatesController : TypedCertificatesController<DaltalinCACertificateParameters>
    {
        public DaltalinCACertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
        {
        }
    }

    [CertificateFormat(CertificateFormats.Cie)]
    [Route("/api/certificates/cie")]
    public class CieCertificatesController : TypedCertificatesController<CieCertificateParameters>
    {
        public CieCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
        {
        }
    }
}
