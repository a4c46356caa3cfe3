/*
 * Lets an anonymous, cross-origin client take part in a client-side signature identified by a
 * token in the URL: it reads the hash to sign, supplies the signer certificate and posts the
 * finished signature. Every action first parses the token, turning any parse failure into a
 * not-found error. It then loads the pending signature and its originating process, either an
 * Authentication or a SignatureProcess, which decides whose user id events are recorded under. GET
 * fails while no to-sign hash exists, and a signature can be posted only once. Each action writes
 * its events through its own ApplicationDbContext and saves that context before returning.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Melsano.CommonWebApi;
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.PendingSignature;
using Melsano.TelreTo.Site.Classes;
using NLog;

namespace Melsano.TelreTo.Site.Api
{

	[AllowAnonymous]
	public class PendingSignatureController : BaseApiController
	{
		/// <summary>
		/// The new static logger hides the base class one, so entries from these actions are named
		/// after this class.
		/// </summary>
		static new Logger logger = LogManager.GetCurrentClassLogger();

		// GET: Api/PendingSignatures/{tokenValue}
		[HttpGet]
		[ResponseType(typeof(GetPendingSignatureResponse))]
		[EnableCors("*", "*", "*")]
		[Route("Api/PendingSignatures/{tokenValue}")]
		public async Task<IHttpActionResult> Get(string tokenValue)
		{
			logger.Debug("Action started: GET Api/PendingSignatures/{{tokenValue}} -- tokenId: {0}",
				Token.GetId(tokenValue));

			// Validate token
			Token token;
			try
			{
				// A malformed token is reported as a missing pending signature rather than as a
				// format error.
				token = new Token(tokenValue);
			}
			catch
			{
				throw RestServerResourceNotFoundException.Create(Entities.PendingSignature,
					Resources.General.PendingSignature, tokenValue);
			}

			var pendingSign = await OwinDbContext.GetClientSideSignatureAsync(token);

			// No hash means no certificate has produced to-sign bytes yet, so there is nothing for
			// the client to sign.
			if (pendingSign.ToSignHash == null)
			{
				throw new TelreToException(ErrorCodes.PendingSignatureCertificateNotSelected);
			}

			var response = new GetPendingSignatureResponse
			{
				ToSignHash = pendingSign.ToSignHash,
				DigestAlgorithmOid = pendingSign.DigestAlgorithm.Oid
			};

			if (pendingSign.CertificateContent != null)
			{
				// The thumbprint is the Base64 SHA-256 of the stored certificate bytes and is left
				// unset when no certificate is stored.
				response.CertificateThumbprint = Convert.ToBase64String(DigestAlgorithm.SHA256.ComputeHash(pendingSign.CertificateContent));
			}

			// The read above uses OwinDbContext, but the event is written through a separate
			// context that is created and saved here.
			using (var dbContext = new ApplicationDbContext())
			{
				var origProcess = await dbContext.GetClientSideSignatureOriginatorAsync(token);

				// The event is logged under SignatureSetSignerCertificate and attributed to the
				// originator's user.
				insertEventSuccess(token, origProcess, Operations.SignatureSetSignerCertificate, dbContext);
				await dbContext.SaveChangesAsync();
			}

			logger.Trace("Action ended: GET Api/PendingSignatures/{{tokenValue}} -- tokenId: {0}",
				Token.GetId(tokenValue));

			return Ok(response);

		}
		
		// POST: Api/PendingSignatures/{tokenValue}/Certificate
		[HttpPost]
		[ResponseType(typeof(PostPendingSignatureCertificateResponse))]
		[EnableCors("*", "*", "*")]
		[Route("Api/PendingSignatures/{tokenValue}/Certificate")]
		public async Task<IHttpActionResult> PostCertificate(string tokenValue,
			PostPendingSignatureCertificateRequest request)
		{
			logger.Debug("Action started: POST Api/PendingSignatures/{{tokenValue}}/Certificate -- tokenId: {0}",
				Token.GetId(tokenValue));

			// Validate token
			Token token;
			try
			{
				token = new Token(tokenValue);
			}
			catch
			{
				throw RestServerResourceNotFoundException.Create(Entities.PendingSignature,
					Resources.General.PendingSignature, tokenValue);
			}

			using (var dbContext = new ApplicationDbContext())
			{

				var pendingSign = await dbContext.GetClientSideSignatureAsync(token);

				// A read-only certificate may be resent only byte for byte, and a different one is
				// rejected. A read-only record that has no certificate yet accepts any.
				if (pendingSign.CertificateIsReadOnly && pendingSign.CertificateContent != null
					&& !pendingSign.CertificateContent.SequenceEqual(request.Certificate))
				{
					throw new TelreToException(ErrorCodes.PendingSignatureCertificateReadOnly);
				}

				var origProcess = await dbContext.GetClientSideSignatureOriginatorAsync(token);

				// For an authentication origin the certificate is simply stored, and no to-sign
				// bytes are generated here.
				if (origProcess is Authentication auth)
				{
					pendingSign.CertificateContent = request.Certificate;

					Event.InsertSuccess(dbContext, auth.UserId, Operations.SignatureSetSignerCertificate, ClientLibHeader);
				}
				else if (origProcess is SignatureProcess signatureProcess)
				{
					// To-sign bytes are regenerated only when none exist or the submitted
					// certificate differs from the stored one. Resending the same certificate
					// keeps the current hash and records no event.
					if (pendingSign.ToSignHash == null || !pendingSign.CertificateContent.SequenceEqual(request.Certificate))
					{
						try
						{
							await signatureProcess.GenerateToSignBytesAsync(
								dbContext,
								token.Key,
								request.Certificate
							);

							Event.InsertSuccess(dbContext, signatureProcess.UserId,
								Operations.SignatureSetSignerCertificate, ClientLibHeader);
						}
						catch (ValidationException ex)
						{
							// Events are inserted directly here because dbContext is never saved
							// once the exception is rethrown. Validation failures log at Info and
							// other errors log at Error.
							await Event.InsertDirectAsync(signatureProcess.UserId,
								Operations.SignatureSetSignerCertificate, false, ClientLibHeader,
								"Validation of signer certificate failed -- {0}", ex.ValidationResults);

							logger.Info(ex, "Validation of signer certificate failed -- userId: {0}, signatureProcessId: {1}, signaturePolicyId: {2}, securityContextId: {3}",
								signatureProcess.UserId,
								signatureProcess.Id,
								signatureProcess.SignaturePolicyId,
								signatureProcess.SecurityContextId
							);

							throw;
						}
						catch (Exception ex)
						{
							await Event.InsertDirectExceptionAsync(signatureProcess.UserId,
								Operations.SignatureSetSignerCertificate, ClientLibHeader, ex);

							logger.Error(ex, "Error generating to-sign bytes -- userId: {0}, signatureProcessId: {1}, signaturePolicyId: {2}, securityContextId: {3}",
								signatureProcess.UserId,
								signatureProcess.Id,
								signatureProcess.SignaturePolicyId,
								signatureProcess.SecurityContextId
							);

							throw;
						}
					}
				}
				else
				{
					// Any originator other than the two handled types is rejected.
					throw new NotSupportedException();
				}

				await dbContext.SaveChangesAsync();
	
				// The hash is read after saving, so it reflects any bytes generated above.
				var response = new PostPendingSignatureCertificateResponse
				{
					ToSignHash = pendingSign.ToSignHash,
					DigestAlgorithmOid = pendingSign.DigestAlgorithm.Oid
				};

				logger.Trace("Action ended: POST Api/PendingSignatures/{{tokenValue}}/Certificate -- tokenId: {0}",
					Token.GetId(tokenValue));

				return Ok(response);

			}

		}

		// POST: Api/PendingSignatures/{tokenValue}
		[HttpPost]
		[EnableCors("*", "*", "*")]
		[Route("Api/PendingSignatures/{tokenValue}")]
		public async Task<IHttpActionResult> Post(string tokenValue, PostPendingSignatureRequest request)
		{
			logger.Debug("Action started: POST Api/PendingSignatures/{{tokenValue}} -- tokenId: {0}",
				Token.GetId(tokenValue));
			
			// Validate token
			Token token;
			try
			{
				token = new Token(tokenValue);
			}
			catch
			{
				throw RestServerResourceNotFoundException.Create(Entities.PendingSignature,
					Resources.General.PendingSignature, tokenValue);
			}

			using (var dbContext = new ApplicationDbContext())
			{
				var pendingSign = await dbContext.GetClientSideSignatureAsync(token);

				// If a signature is already stored the request fails, so the first posted
				// signature is the one kept.
				if (pendingSign.Signature != null)
				{
					throw new TelreToException(ErrorCodes.PendingSignatureDone);
				}

				pendingSign.Signature = request.Signature;

				var origProcess = await dbContext.GetClientSideSignatureOriginatorAsync(token);

				insertEventSuccess(token, origProcess, Operations.SignatureSetSignature, dbContext);
				await dbContext.SaveChangesAsync();
			}
			
			logger.Trace("Action ended: POST Api/PendingSignatures/{{tokenValue}} -- tokenId: {0}",
				Token.GetId(tokenValue));

			// Success returns 204 with no body.
			return StatusCode(HttpStatusCode.NoContent);

		}

		/// <summary>
		/// Takes the user id from either kind of originator; for any other type no event is added.
		/// </summary>
		private void insertEventSuccess(Token token, object origProcess, Operations operation,
			ApplicationDbContext dbContext)
		{
			if (origProcess is Authentication auth)
			{
				Event.InsertSuccess(dbContext, auth.UserId, operation, ClientLibHeader);
			}
			else if (origProcess is SignatureProcess signatureProcess)
			{
				Event.InsertSuccess(dbContext, signatureProcess.UserId, operation, ClientLibHeader);
			}
		}

	}

}
