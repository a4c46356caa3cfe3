/*
 * Manages intermediate CA certificates that are owned by a user or held at system level, over Web
 * API routes for listing, reading, downloading, uploading and deleting them. Every read goes
 * through the OwinDbContext queries and decodes the stored CertificateContent bytes into a summary
 * or a full model. All three upload routes share OnUpload and differ only in the owner they pass;
 * the system route passes a null owner. Getting a download link and fetching the content are two
 * separate calls, and the content route is authorized by a download ticket.
 */
using Melsano.CommonWebApi;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.TransactionTracking;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Melsano.TelreTo.Site.Api {

	public class IntermediateCAController : BaseApiController {
		
		
		[HttpGet]
		[Route("Api/IntermediateCAs")]
		[ResponseType(typeof(List<CertificateSummary>))]
		public async Task<IHttpActionResult> List() {
			// Only the caller's own CAs are listed, and each stored row is decoded from its raw
			// bytes into a summary; no rows gives an empty list.
			var cas = await OwinDbContext.GetIntermediateCAsOwnedByUser(UserId).ToListAsync();
			var ret = cas.ConvertAll(ca => ModelConversions.ToSummary(Pki.PKCertificate.Decode(ca.CertificateContent)));
			return Ok(ret);
		}

		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpGet]
		[Route("Api/Users/{id}/IntermediateCAs/")]
		[ResponseType(typeof(List<CertificateSummary>))]
		public async Task<IHttpActionResult> ListOfUser(string id) {
			// This is the same as List but for any user id, so it carries the admin claim
			// requirement.
			var cas = await OwinDbContext.GetIntermediateCAsOwnedByUser(id).ToListAsync();
			var ret = cas.ConvertAll(ca => ModelConversions.ToSummary(Pki.PKCertificate.Decode(ca.CertificateContent)));
			return Ok(ret);
		}

		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpGet]
		[Route("Api/Admin/IntermediateCAs")]
		[ResponseType(typeof(List<CertificateSummary>))]
		public async Task<IHttpActionResult> ListSystem() {
			// System-level CAs come from a separate query, distinct from any user's list.
			var cas = await OwinDbContext.GetSystemIntermediateCAs().ToListAsync();
			var ret = cas.ConvertAll(ca => ModelConversions.ToSummary(Pki.PKCertificate.Decode(ca.CertificateContent)));
			return Ok(ret);
		}

		[HttpGet]
		[Route("Api/IntermediateCAs/{thumbprint}")]
		[ResponseType(typeof(CertificateModel))]
		public async Task<IHttpActionResult> Get(string thumbprint) {
			// The lookup is limited to the CAs the caller may see, with IsAdmin passed to widen
			// that set. The bytes are then decoded against the caller's CA store, unlike the list
			// endpoints, which decode the bytes alone.
			var ca = await OwinDbContext.GetIntermediateCAAsync(thumbprint, OwinDbContext.GetIntermediateCAsVisibleToUser(UserId, IsAdmin));
			var caStore = OwinDbContext.GetCAStore(UserId);
			var ret = ModelConversions.ToModel(Pki.PKCertificate.Decode(ca.CertificateContent, caStore));
			return Ok(ret);
		}

		[HttpGet]
		[Route("Api/IntermediateCAs/{thumbprint}/DownloadLink")]
		public async Task<IHttpActionResult> GetDownloadLink(string thumbprint) {
			var ca = await OwinDbContext.GetIntermediateCAAsync(thumbprint, OwinDbContext.GetIntermediateCAsVisibleToUser(UserId, IsAdmin));
			// The link points at the Content route below, which is where the file bytes are
			// actually served.
			return new DownloadLinkResult(string.Format("/Api/IntermediateCAs/{0}/Content", thumbprint));
		}

		[AuthorizeByDownloadTicket]
		[HttpGet]
		[Route("Api/IntermediateCAs/{thumbprint}/Content")]
		public async Task<IHttpActionResult> Download(string thumbprint) {
			// The query runs over all intermediate CAs rather than the caller's visible set;
			// access to this route rests on the AuthorizeByDownloadTicket attribute instead of a
			// user scope.
			var ca = await OwinDbContext.GetIntermediateCAAsync(thumbprint, OwinDbContext.IntermediateCAs);
			var bytes = ca.CertificateContent;
			// The file is sent as a DER certificate media type, and its file name is taken from
			// the decoded certificate.
			return this.File(bytes, "application/pkix-cert", Util.GetCertificateFileName(Pki.PKCertificate.Decode(bytes)));
		}

		[HttpPost]
		[Route("Api/IntermediateCAs")]
		[ResponseType(typeof(CertificateModel))]
		public async Task<IHttpActionResult> Post() {
			return await OnUpload(UserId);
		}

		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpPost]
		[Route("Api/{id}/IntermediateCAs")]
		[ResponseType(typeof(CertificateModel))]
		public async Task<IHttpActionResult> PostUser(string id) {
			return await OnUpload(id);
		}

		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpPost]
		[Route("Api/Admin/IntermediateCAs")]
		[ResponseType(typeof(CertificateModel))]
		public async Task<IHttpActionResult> PostSystem() {
			// A null owner is what makes the upload a system-level CA, matching ListSystem and
			// DeleteSystem.
			return await OnUpload(null);
		}

		/// <summary>
		/// This is shared by all upload routes. It reads the certificate, rejects self-signed,
		/// non-CA and duplicate certificates, stores it under the given owner and returns 201 with
		/// the full model.
		/// </summary>
		private async Task<IHttpActionResult> OnUpload(string userId) {
			// Get the uploaded file
			byte[] contentBytes;
			HttpRequest request = HttpContext.Current.Request;
			// With no multipart files the raw request body is taken as the certificate. Otherwise
			// only the first uploaded file is read, and any others are ignored.
			if (request.Files.Count == 0) {
				contentBytes = await Request.Content.ReadAsByteArrayAsync();
			} else {
				using (var memoryStream = new System.IO.MemoryStream()) {
					request.Files[0].InputStream.CopyTo(memoryStream);
					contentBytes = memoryStream.ToArray();
				}
			}

			// Parse the certificate
			Pki.PKCertificate cert = Util.DecodeCertificateWithoutChainLoading(contentBytes);

			// A certificate must be both issued by another certificate and marked as a CA; a
			// self-signed CA fails the first check, and a non-self-signed end-user certificate
			// fails the second.
			if (cert.IsSelfSigned) {
				throw new TelreToException(ErrorCodes.SelfSignedCertificateNotAllowed, "A self-signed certificate cannot be added as an intermediate CA");
			}
			if (!cert.IsCA) {
				throw new TelreToException(ErrorCodes.EndUserCertificateNotAllowed, "An end-user certificate cannot be added as an intermediate CA");
			}

			// Duplicates are matched by SHA-1 thumbprint only among the CAs returned for this
			// userId, so the same certificate can still be added under a different owner.
			if (OwinDbContext.GetIntermediateCAsOwnedByUser(userId).Any(ca => ca.CertificateThumbprint == cert.ThumbprintSHA1)) {
				throw new TelreToException(ErrorCodes.CertificateNotFoundForThumbprint, "The given certificate is already registered as an intermediate CA");
			}

			var ca2 = IntermediateCA.Create(userId, cert);
			OwinDbContext.IntermediateCAs.Add(ca2);
			// The row is saved before the Location URI and model are built, so the returned
			// address refers to a stored record.
			await OwinDbContext.SaveChangesAsync();
			var location = new Uri(Request.RequestUri, string.Format("/Api/IntermediateCAs/{0}", Util.ConvertToHexString(cert.ThumbprintSHA1, false)));
			var ret = ModelConversions.ToModel(cert);
			return Created(location, ret);
		}

		[HttpDelete]
		[Route("Api/IntermediateCAs/{thumbprint}")]
		public async Task<IHttpActionResult> Delete(string thumbprint) {
			// The removal becomes permanent only when SaveChangesAsync commits the context's
			// tracked changes.
			await OwinDbContext.DeleteIntermediateCAAsync(thumbprint, UserId, IsAdmin);
			await OwinDbContext.SaveChangesAsync();
			return StatusCode(HttpStatusCode.NoContent);
		}

		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpDelete]
		[Route("Api/Admin/IntermediateCAs/{thumbprint}")]
		public async Task<IHttpActionResult> DeleteSystem(string thumbprint) {
			// This admin route passes only the thumbprint, with no user or admin flag, unlike
			// Delete.
			await OwinDbContext.DeleteSystemIntermediateCAAsync(thumbprint);
			await OwinDbContext.SaveChangesAsync();
			return StatusCode(HttpStatusCode.NoContent);
		}

	}
}
