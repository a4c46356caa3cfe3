/*
 * Exposes PAdES signature endpoints in two phases, plus a route that opens existing signatures. A
 * start call sends the PDF to SignatureProcess.Start and returns a token in the Location header. A
 * later complete call passes that token, with or without client-computed signature bytes, to
 * SignatureProcess.CompleteAsync. The v1 and v2 variants share the private requestSignature and
 * complete helpers, and they differ in how the PDF arrives and in whether the result may be kept
 * as a blob behind a download link.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.SignatureExplorers;
using Melsano.TelreTo.Site.Classes.TransactionTracking;
using NLog;
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Melsano.TelreTo.Site.Api {
	[ValidateModelState]
	public class PadesSignatureController : BaseApiController {

		private static Logger logger = LogManager.GetCurrentClassLogger();

		[Attributes.RestrictTransaction(TransactionTypes.SignaturePerCredit)]
		[HttpPost]
		[Route("Api/PadesSignatures")]
		[ResponseType(typeof(PadesSignaturePostResponse))]
		public async Task<IHttpActionResult> Start(PadesSignaturePostRequestV1 request) {
			logger.Debug($"Action started: POST Api/PadesSignatures -- userId: {UserId}, signaturePolicyId: {request?.SignaturePolicyId}, securityContextId: {request?.SecurityContextId}");
			// In v1 the PDF arrives as inline bytes and is wrapped with RequestFile.FromContent.
			var responseTuple = await requestSignature(RequestFile.FromContent(request.PdfToSign), request);
			logger.Trace("Action ended: POST Api/PadesSignatures -- userId: " + UserId);
			return Created(responseTuple.Item1, responseTuple.Item2);
		}

		[Attributes.RestrictTransaction(TransactionTypes.SignaturePerCredit)]
		[HttpPost]
		[Route("Api/v2/PadesSignatures")]
		[ResponseType(typeof(PadesSignaturePostResponse))]
		public async Task<IHttpActionResult> Start(PadesSignaturePostRequestV2 request) {
			logger.Debug($"Action started: POST Api/PadesSignatures/v2 -- userId: {UserId}, signaturePolicyId: {request?.SignaturePolicyId}, securityContextId: {request?.SecurityContextId}");
			// In v2 the PDF arrives as a file model and is wrapped with RequestFile.FromModel;
			// everything after this is shared with v1.
			var responseTuple = await requestSignature(RequestFile.FromModel(request.PdfToSign), request);
			logger.Trace("Action end: POST Api/PadesSignatures/v2 -- userId: " + UserId);
			return Created(responseTuple.Item1, responseTuple.Item2);
		}

		/// <summary>
		/// Both start routes end here. The helper checks the visual representation, starts the
		/// signature process for the current user and returns the resource URI plus the filled
		/// response.
		/// </summary>
		private async Task<Tuple<Uri, SignatureStartResponse>> requestSignature(RequestFile fileToSign, PadesSignaturePostRequestBase request) {
			var user = await GetApplicationUserAsync();

			var visRep = request.VisualRepresentation;
			// The comparison is lifted over nulls, so a missing representation, text or font size
			// makes it false and passes. A FontSize of 0 or -3 evaluates to true and throws.
			if (visRep?.Text?.FontSize <= 0) {
				throw new TelreToException(ErrorCodes.FontSizeMustBeGreaterThanZero, "Font size must be greater than 0.");
			}

			var startReq = new SignatureProcess.StartRequest(fileToSign, request);

			logger.Trace($"Calling SignatureProcess.Start -- userId: {UserId}, blobKey: {fileToSign.BlobKey}");
			// The client library header is forwarded along with the request, and the returned
			// token identifies the pending signature in the later complete calls.
			var startResult = await SignatureProcess.Start(OwinDbContext, user, startReq, ClientLibHeader);
			// The Location is built from the token on the v1 path even when the request came
			// through the v2 route.
			var location = new Uri(Request.RequestUri, string.Format("/Api/PadesSignatures/{0}", startResult.Token));
			var ret = startResult.Fill(new PadesSignaturePostResponse());
			return new Tuple<Uri, SignatureStartResponse>(location, ret);
		}

        [Attributes.RestrictTransaction(TransactionTypes.SignaturePerCredit)]
		[HttpPost]
		[Route("Api/PadesSignatures/{token}/SignedBytes")]
		[ResponseType(typeof(PadesSignaturePostSignedBytesResponse))]
		public async Task<IHttpActionResult> Complete(string token, [FromBody] PadesSignaturePostSignedBytesRequest request) {
			logger.Debug($"Action started: POST Api/PadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}, userId: {UserId}, signatureLen: {request?.Signature?.Length}");
			// The client has computed the signature bytes over what the start call returned, and
			// they are handed on to complete with the token.
			var ret = await complete(token, request.Signature);
			logger.Trace($"Action ended: POST Api/PadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}");
			return ret;
		}

        [Attributes.RestrictTransaction(TransactionTypes.SignaturePerCredit)]
		[HttpPost]
		[Route("Api/PadesSignatures/{token}/Finalize")]
		[ResponseType(typeof(PadesSignaturePostSignedBytesResponse))]
		public async Task<IHttpActionResult> Finalize(string token) {
			logger.Debug($"Action started: POST Api/PadesSignatures/{{token}}/Finalize -- tokenId: {Token.GetId(token)}, userId: {UserId}");
			// No signature bytes are passed here, and CompleteAsync receives null for the
			// signature.
			var ret = await complete(token, null);
			logger.Trace($"Action ended: POST Api/PadesSignatures/{{token}}/Finalize -- tokenId: {Token.GetId(token)}");
			return ret;
		}

		/// <summary>
		/// CanStore is false, so the signed PDF is always expected back as inline content in
		/// SignedPdf rather than as a stored blob.
		/// </summary>
		private async Task<IHttpActionResult> complete(string token, byte[] signature) {
			var user = await GetApplicationUserAsync();
			var res = await SignatureProcess.CompleteAsync(OwinDbContext, user, SignatureTypes.Pades, token, signature, new SignatureProcess.CompleteOptions { CanStore = false }, ClientLibHeader);
			var ret = new PadesSignaturePostSignedBytesResponse() {
				SignedPdf = res.SignatureFile.Content,
				Certificate = res.Certificate,
				CallbackArgument = res.CallbackArgument
			};
			return Ok(ret);
		}

		[Attributes.RestrictTransaction(TransactionTypes.SignaturePerCredit)]
		[HttpPost]
		[Route("Api/v2/PadesSignatures/{token}/SignedBytes")]
		[ResponseType(typeof(SignatureResultModel))]
		public async Task<IHttpActionResult> CompleteV2(string token, [FromBody] CompleteSignatureRequest request) {
			logger.Debug($"Action started: POST Api/v2/PadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}, userId: {UserId}, signature: {request.Signature}");
			var user = await GetApplicationUserAsync();

			// Unlike v1, storing is allowed, with SignatureKeepAlive as the blob lifetime, and the
			// client may ask for a blob result through ForceBlobResult.
			var res = await SignatureProcess.CompleteAsync(OwinDbContext, user, SignatureTypes.Pades, token, request.Signature, new SignatureProcess.CompleteOptions {
				CanStore = true,
				BlobKeepAlive = SignatureKeepAlive,
				ForceBlobResult = request.ForceBlobResult
			}, ClientLibHeader);
			// When the result was stored as a blob, a download link with the same keep-alive is
			// attached as its Url; otherwise the content is returned inline.
			if (res.SignatureFile.BlobToken != null) {
				res.SignatureFile.Url = IssueDownloadLink(res.SignatureFile.BlobToken, SignatureKeepAlive);
			}
			logger.Trace($"Action ended: POST Api/v2/PadesSignatures/{{token}}/SignedBytes -- tokenId: {Token.GetId(token)}");
			return Ok(res);
		}

        [Attributes.RestrictTransaction(TransactionTypes.SignaturePerOpenSignature)]
		[HttpPost]
		[Route("Api/PadesSignatures/Open")]
		[ResponseType(typeof(PadesSignatureModel))]
		public async Task<IHttpActionResult> OpenSignature([FromBody] OpenSignatureRequestModel request) {
			logger.Debug($"Action started: POST Api/PadesSignatures/Open -- userId: {UserId}, validate: {request.Validate}, securityContextId: {request.SecurityContextId}, defaultSignaturePolicyId: {request.DefaultSignaturePolicyId}");
			// Opening an existing signed PDF is delegated to PadesSignatureExplorer, which is
			// built from the current request context and receives the whole request model.
			var explorer = new PadesSignatureExplorer(AppRequestContext);
			var res = await explorer.OpenAsync(request);
			logger.Trace("Action ended: POST Api/PadesSignatures/Open -- userId: " + UserId);
			return Ok(res);
		}
	}
}
