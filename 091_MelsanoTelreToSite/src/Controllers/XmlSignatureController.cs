using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SignatureCompatibilityService = Melsano.TelreTo.Site.Services.SignatureCompatibilityService;

namespace Melsano.TelreTo.Site.Controllers
{
	/// <summary>
	/// Controller with XML signature services. (legacy)
    /// Please check our current signature API at /Api/signatures
	/// </summary>
	[DocumentedApi]
    [ApiController]
	[Route("Api/XmlSignatures")]
	public class XmlSignatureController
		: ControllerBase
	{
        readonly SignatureCompatibilityService signatureCompatibilityService;
        readonly RemoteTokenProvider remoteTokenProvider;
        readonly EntitiesRepository entitiesRepository;
        readonly ModelConverter mc;
        readonly IAuthorizationService authorizationService;
        readonly IOptions<GeneralConfig> generalConfig;

        public XmlSignatureController(
            SignatureCompatibilityService signatureCompatibilityService,
            RemoteTokenProvider remoteTokenProvider,
            EntitiesRepository entitiesRepository,
            ModelConverter mc,
            IAuthorizationService authorizationService,
            IOptions<GeneralConfig> generalConfig
        ) {
            this.signatureCompatibilityService = signatureCompatibilityService;
            this.remoteTokenProvider = remoteTokenProvider;
            this.entitiesRepository = entitiesRepository;
            this.mc = mc;
            this.authorizationService = authorizationService;
            this.generalConfig = generalConfig;
        }

		/// <summary>
		/// [OBSOLETE] Starts the signature of a complete XML file. Please use /Api/v2/XmlSignatures and specifying the parameter "xml".
		/// </summary>
		[HttpPost("FullXmlSignature")]
		[SwaggerResponse(201, Type = typeof(XmlSignaturePostResponse))]
		public async Task<IActionResult> Start(FullXmlSignaturePostRequest request) {
			return await startSignatureAsync(request);
		}

		/// <summary>
		/// [OBSOLETE] Starts the signature of an element within an XML file. Please use /Api/v2/XmlSignatures and situating the files within the "belonguingXml" array.
		/// </summary>
		[HttpPost("XmlElementSignature")]
		[SwaggerResponse(201, Type = typeof(XmlSignaturePostResponse))]
        public async Task<IActionResult> Start(XmlElementSignaturePostRequest request) {
            return await startSignatureAsync(request);
        }

        /// <summary>
        /// Both legacy start routes share this path; the XML is wrapped as inline content, not as
        /// an uploaded file reference.
        /// </summary>
        private async Task<IActionResult> startSignatureAsync(XmlSignatureStartRequest request) {
            var file = new FileReferenceModel {
                Content = request.Xml
            };
            var model = await signatureCompatibilityService.StartXmlSignatureAsync(file, request);
            // The Location header points at the legacy token route, built from the configured site
            // address rather than the incoming host.
            return Created(
                new Uri(generalConfig.Value.GetSiteUri(),
                    $"/Api/XmlSignatures/{model.Token}"),
                model
            );
        }

        /// <summary>
        /// [OBSOLETE] Finishes the signature process of a complete XML file, after the signature file is retrieve by the member.
        /// Please use /Api/v2/XmlSignatures action passing "signature" parameter with the signature.
        /// </summary>
        /// <param name="token">A token as returned by the Start() action</param>
        /// <param name="request">The request to complete the signature process</param>
        [HttpPost("{token}/SignedBytes")]
		public async Task<XmlSignaturePostSignedBytesResponse> Complete(
			string token, XmlSignaturePostSignedBytesRequest request)
		{
			return await completeSignatureAsync(token, request.Signature);
		}

		/// <summary>
		/// [OBSOLETE] Finalizes the signature process with LocalSignatureContext.
		/// Please use /Api/v2/XmlSignatures action passing "token" parameter with the signature.
		/// </summary>
		[HttpPost("{token}/Finalize")]
		public async Task<XmlSignaturePostSignedBytesResponse> Finalize(string token)
		{
			return await completeSignatureAsync(token);
		}

		/// <summary>
		/// A null signature means the signature was computed server-side, as in the Finalize route;
		/// otherwise the client's signed bytes are used.
		/// </summary>
		private async Task<XmlSignaturePostSignedBytesResponse> completeSignatureAsync(string token, byte[] signature = null) {
            // The token is mapped to the stored signature state before anything else, so an
            // unknown token fails here.
            var documentSignature = await entitiesRepository.GetRequiredDocumentSignatureStateAsync(remoteTokenProvider.GetRemoteSignatureStateId(token));
            // The caller must hold the sign permission on this specific signature state, not
            // merely be authenticated.
            await authorizationService.RequirePermissionAsync(User, documentSignature, Permissions.Permission_Sign_Sign);
            // The signed XML is written into this buffer by the service and copied out only after
            // completion succeeds.
            using var buffer = new MemoryStream();
            var (cert, callbackArgument) = await signatureCompatibilityService.CompleteSignatureAsync(documentSignature, signature, buffer);
            return new XmlSignaturePostSignedBytesResponse {
                Certificate = mc.ToModel(cert),
                CallbackArgument = callbackArgument,
                SignedXml = buffer.ToArray()
            };
        }

        /// <summary>
        /// [OBSOLETE] Opens a signed XML file containing a XML signature. Please use /Api/v2/XmlSignatures/Open
        /// </summary>
        /// <param name="request">The object containing information on the signed XML document</param>
        [HttpPost("Open")]
		public async Task<List<XmlSignatureModel>> OpenSignature(OpenXmlSignatureRequestModel request) {
            return await openSignatureAsync(request);
        }

		/// <summary>
		/// Same as Api/XmlSignatures/Open, but returns all document XML signatures found in a single object
		/// </summary>
		/// <remarks>
		/// New version of the path "Open" currently on deprecation
		/// </remarks>
		[HttpPost("/Api/v2/XmlSignatures/Open")]
		public async Task<XmlSignatureResponseModel> OpenSignatureV2(OpenXmlSignatureRequestModel request) {
            var response = new XmlSignatureResponseModel();
            response.Signatures = await openSignatureAsync(request);
            return response;
        }

        /// <summary>
        /// The MIME type is fixed to XML and compatibility mode is off, so non-XML content is not
        /// treated as a signature container here.
        /// </summary>
        private async Task<List<XmlSignatureModel>> openSignatureAsync(OpenXmlSignatureRequestModel request) {
            var model = await signatureCompatibilityService.OpenSignatureAsync(request,
                mimeType: "application/xml");
            // Each signer is converted to the legacy XML model; an XML with no signatures gives an
            // empty list.
            return model.Signers.ConvertAll((sm) => mc.ToLegacyXml(sm));
        }
    }
}
