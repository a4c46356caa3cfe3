/*
 * Exposes the HTTP endpoints of a two-step XML signing flow plus endpoints for opening existing
 * XML signatures. The four Start overloads each build a SignatureProcess.StartRequest tagged with
 * an XmlSignatureTypes value and that kind's own fields, then hand it to the private start helper.
 * That helper calls SignatureProcess.Start and answers 201 Created with a Location built from the
 * returned token. The token then drives the second step: Complete posts signature bytes computed
 * by the client, Finalize posts none, and both go through complete, which returns the signed XML
 * and certificate. The Open endpoints read signatures from a given file through
 * XmlSignatureExplorer.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.SignatureExplorers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Melsano.TelreTo.Site.Api {
	[ValidateModelState]
	public class XmlSignatureController : BaseApiController {

		/// <summary>
		/// Shared by all controller instances; each action logs its identifiers at Debug when it
		/// starts and a short line at Trace when it ends.
		/// </summary>
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Every signing action requires the Signature transaction type, while the Open actions
		/// below use OpenSignature instead.
		/// </summary>
		[RestrictTransaction(TransactionTypes.Signature)]
		[HttpPost]
		[Route("Api/XmlSignatures/FullXmlSignature")]
		[ResponseType(typeof(XmlSignaturePostResponse))]
		public async Task<IHttpActionResult> Start(FullXmlSignaturePostRequest request) {
			logger.Debug($"Action started: POST Api/XmlSignatures/FullXmlSignature -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}");
			// A full-document signature needs nothing beyond what the constructor takes from the
			// request.
			var startRequest = new SignatureProcess.StartRequest(XmlSignatureTypes.FullXml, request);
			var result = await start(startRequest);
			logger.Trace("Action ended: POST Api/XmlSignatures/FullXmlSignature -- userId: " + UserId);
			return result;
		}

		[RestrictTransaction(TransactionTypes.Signature)]
		[HttpPost]
		[Route("Api/XmlSignatures/XmlElementSignature")]
		[ResponseType(typeof(XmlSignaturePostResponse))]
		public async Task<IHttpActionResult> Start(XmlElementSignaturePostRequest request) {
			logger.Debug($"Action started: POST Api/XmlSignatures/XmlElementSignature -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}, elementId: {request.ElementToSignId}");
			// Element signing also carries the id of the element to sign and the table used to
			// resolve ids.
			var startRequest = new SignatureProcess.StartRequest(XmlSignatureTypes.XmlElement, request) {
				ElementToSignId = request.ElementToSignId,
				IdResolutionTable = request.IdResolutionTable
			};
			var result = await start(startRequest);
			logger.Trace("Action ended: POST Api/XmlSignatures/XmlElementSignature -- userId: " + UserId);
			return result;
		}

		[RestrictTransaction(TransactionTypes.Signature)]
		[HttpPost]
		[Route("Api/XmlSignatures/DetachedResourceXmlSignature")]
		[ResponseType(typeof(XmlSignaturePostResponse))]
		public async Task<IHttpActionResult> Start(DetachedResourceXmlSignatureRequest request) {
			logger.Debug($"Action started: POST Api/XmlSignatures/DetachedResourceXmlSignature -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}");
			// The detached content is wrapped as a request file, and its reference URI travels
			// separately.
			var startRequest = new SignatureProcess.StartRequest(XmlSignatureTypes.DetachedResource, request) {
				FileToSign = RequestFile.FromContent(request.DetachedResourceToSignContent),
				DetachedResourceUri = request.DetachedResourceReferenceUri
			};
			var result = await start(startRequest);
			logger.Trace("Action ended: POST Api/XmlSignatures/DetachedResourceXmlSignature -- userId: " + UserId);
			return result;
		}

		[RestrictTransaction(TransactionTypes.Signature)]
		[HttpPost]
		[Route("Api/XmlSignatures/OnlineResourceXmlSignature")]
		[ResponseType(typeof(XmlSignaturePostResponse))]
		public async Task<IHttpActionResult> Start(OnlineResourceXmlSignatureRequest request) {
			logger.Debug($"Action started: POST Api/XmlSignatures/OnlineResourceXmlSignature -- userId: {UserId}, signaturePolicyId: {request.SignaturePolicyId}, securityContextId: {request.SecurityContextId}, resourceUri: {request.ResourceToSignUri}");
			// An online resource is passed only by its URI, with no content in the request.
			var startRequest = new SignatureProcess.StartRequest(XmlSignatureTypes.OnlineResource, request) {
				OnlineResourceToSignUri = request.ResourceToSignUri
            };
			var result = await start(startRequest);
			logger.Trace("Action ended: POST Api/XmlSignatures/OnlineResourceXmlSignature -- userId: " + UserId);
			return result;
		}

		/// <summary>
		/// Shared by all four Start overloads, so they differ only in the StartRequest they build.
		/// </summary>
		private async Task<IHttpActionResult> start(SignatureProcess.StartRequest startRequest) {
            var user = await GetApplicationUserAsync();
            var result = await SignatureProcess.Start(OwinDbContext, user, startRequest, ClientLibHeader);
			var baseLocation = this.Request.RequestUri;
			var location = new System.Uri(baseLocation, $"/Api/XmlSignatures/{result.Token}");
			// Fill copies the start result into a new response object, and that object becomes the
			// Created body.
			var signatureResponse = result.Fill(new XmlSignaturePostResponse());
			return this.Created(location, signatureResponse);
		}

		[RestrictTransaction(TransactionTypes.Signature)]
		[HttpPost]
		[Route("Api/XmlSignatures/{token}/SignedBytes")]
		[ResponseType(typeof(XmlSignaturePostSignedBytesResponse))]
		public async Task<IHttpActionResult> Complete(string token, XmlSignaturePostSignedBytesRequest request) {
			// Only the token's id and the signature length are logged, not the full token or the
			// bytes.
			logger.Debug($"Action started: POST Api/XmlSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}, userId: {UserId}, signatureLen: {request?.Signature?.Length}");
			var result = await complete(token, request.Signature);
			logger.Trace($"Action ended: POST Api/XmlSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}");
			return result;
		}

		[RestrictTransaction(TransactionTypes.Signature)]
		[HttpPost]
		[Route("Api/XmlSignatures/{token}/Finalize")]
		[ResponseType(typeof(XmlSignaturePostSignedBytesResponse))]
		public async Task<IHttpActionResult> Finalize(string token) {
			logger.Debug($"Action started: POST Api/XmlSignatures/{{token}}/Finalize -- tokenId: {Token.GetId(token)}, userId: {UserId}");
			// Finalize passes a null signature, so the same completion path runs without bytes
			// from the client.
			var result = await complete(token, null);
			logger.Trace($"Action ended: POST Api/XmlSignatures/{{token}}/Finalize -- tokenId: {Token.GetId(token)}");
			return result;
		}

		private async Task<IHttpActionResult> complete(string token, byte[] signature) {
            var user = await GetApplicationUserAsync();
            // CanStore is false, and the signed XML goes back inline in the response body.
            var signResult = await SignatureProcess.CompleteAsync(OwinDbContext, user, SignatureTypes.Xml, token, signature, new SignatureProcess.CompleteOptions() {
                CanStore = false
            }, ClientLibHeader);
            var response = new XmlSignaturePostSignedBytesResponse() {
				SignedXml = signResult.SignatureFile.Content,
				Certificate = signResult.Certificate,
				CallbackArgument = signResult.CallbackArgument
			};
			return this.Ok(response);
		}

		[RestrictTransaction(TransactionTypes.OpenSignature)]
		[HttpPost]
		[Route("Api/XmlSignatures/Open")]
		[ResponseType(typeof(List<XmlSignatureModel>))]
		public async Task<IHttpActionResult> OpenSignature(OpenXmlSignatureRequestModel request) {
			logger.Debug($"Action started: POST Api/XmlSignatures/Open -- userId: {UserId}, DefaultSignaturePolicyId: {request.DefaultSignaturePolicyId}, securityContextId: {request.SecurityContextId}, file.Url: {request.File.Url}, file.BlobToken: {request.File.BlobToken}");
			// This version returns only the Signatures list from the explorer result.
			var signatures = (await new XmlSignatureExplorer(AppRequestContext)
                .OpenAsync(request))
                .Signatures;
			logger.Trace("Action ended: POST Api/XmlSignatures/Open -- userId: " + UserId);
			return this.Ok(signatures);
		}

        [RestrictTransaction(TransactionTypes.OpenSignature)]
        [HttpPost]
        [Route("Api/v2/XmlSignatures/Open")]
        [ResponseType(typeof(XmlSignatureResponseModel))]
        public async Task<IHttpActionResult> OpenSignatureV2(OpenXmlSignatureRequestModel request) {
            logger.Debug($"Action started: POST Api/v2/XmlSignatures/Open -- userId: {UserId}, DefaultSignaturePolicyId: {request.DefaultSignaturePolicyId}, securityContextId: {request.SecurityContextId}, file.Url: {request.File.Url}, file.BlobToken: {request.File.BlobToken}");
            // Version 2 returns the whole explorer result, not just its list of signatures.
            var result = await new XmlSignatureExplorer(AppRequestContext).OpenAsync(request);
            logger.Trace("Action ended: POST Api/v2/XmlSignatures/Open -- userId: " + UserId);
            return this.Ok(result);
        }

    }
}
