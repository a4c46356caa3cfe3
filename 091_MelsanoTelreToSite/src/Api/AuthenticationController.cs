/*
 * Exposes certificate authentication as a challenge and response over Web API. Post generates a
 * nonce, stores an authentication process holding that nonce, a client-side signature record, the
 * security context and policy options, and returns a token with the data and hash to sign.
 * PostSignedBytes and Finalize then look that process up by token and user, validate the signature
 * and certificate with the context's trust arbitrator, record an ApiTransaction and remove the
 * process. LegacyGet and LegacyPost run the same exchange without a token, keeping the nonce in an
 * ApplicationNonceStore instead. Each action logs, inserts an Event, saves once, and on any
 * exception writes an exception event directly and rethrows.
 */
using Melsano.CommonWebApi;
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Api.Authentications;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Resources;
using NLog;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace Melsano.TelreTo.Site.Api
{
	// validate model state automatically
	[ValidateModelState]

	public class AuthenticationController : BaseApiController
	{


		/// <summary>
		/// Shared by all instances; every action logs its start at Debug level and its end at Trace
		/// level.
		/// </summary>
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();


		/// <summary>
		/// Initializes an authentication.
		/// </summary>
		[RestrictTransaction(TransactionTypes.CertificateAuthentication)]
		[HttpPost]
		[Route("Api/Authentications")]
		[ResponseType(typeof(AuthenticationsPostResponse))]
		public async Task<IHttpActionResult> Post(AuthenticationsPostRequest request)
		{
			logger.Debug(string.Format("Action started: POST Api/Authentications -- userId: {0}, securityContextId: {1}", UserId, request.SecurityContextId));

			try
			{
				var user = await GetApplicationUserAsync(OwinDbContext);

				// The context is kept on the process, so completion uses this trust configuration
				// and does not read it from a later request.
				var securityContext = await OwinDbContext.GetSecurityContextAsync(request.SecurityContextId, UserId);

				// the following nonce store is a pseudo-store, as we're starting and completed in the same page
				var nonceStore = new PseudoNonceStore();
				// The return value of Start is ignored; the nonce is taken from the pseudo store
				// afterwards, so this call must come before reading StoredNonce.
				new Pki.PKCertificateAuthentication(nonceStore).Start();
				var nonce = nonceStore.StoredNonce;

				// The pseudo store keeps the nonce only in memory, so it is copied onto the
				// process here to survive until completion.
				var authProcess = Authentication.Insert(OwinDbContext, user);
				authProcess.Nonce = nonce;
				// The client-side signature record is bound to the nonce and the authentication
				// digest algorithm; its Id is what the token carries.
				authProcess.ClientSideSignature = ClientSideSignature.Create(nonce, Pki.PKCertificateAuthentication.DigestAlgorithm, null);
				authProcess.SecurityContext = securityContext;
				// A missing flag counts as false; it is saved so the completing call applies the
				// same revocation policy.
				authProcess.PolicyOptions = new PolicyOptions { IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown ?? false };

				var tokenValue = new Token(authProcess.ClientSideSignature.Id).Value;

				// Both the raw nonce and its precomputed hash, plus the digest OID, are returned
				// so the client can sign either the data or the hash.
				var response = new AuthenticationsPostResponse
				{
					Token = tokenValue,
					ToSignData = nonce,
					ToSignHash = Pki.PKCertificateAuthentication.DigestAlgorithm.ComputeHash(nonce),
					DigestAlgorithmOid = Pki.PKCertificateAuthentication.DigestAlgorithm.Oid
				};

				Event.InsertSuccess(
					OwinDbContext, UserId, Operations.StartCertificateAuthentication, ClientLibHeader,
					"SecurityContextId: {0}", request.SecurityContextId
				);

				// One save writes the process, signature record and event together; if it throws,
				// the catch block records the failure.
				await OwinDbContext.SaveChangesAsync();

				logger.Trace("Action ended: POST Api/Authentications -- userId: " + UserId);

				return Ok(response);
			}
			catch (Exception ex)
			{
				await Event.InsertDirectExceptionAsync(UserId, Operations.StartCertificateAuthentication, ClientLibHeader, ex);
				// Bare throw rethrows the original exception with its stack after the exception
				// event is written.
				throw;
			}
		}


		/// <summary>
		/// Completes an authentication by using the bytes signed by the client.
		/// </summary>
		/// <param name="tokenValue">Token generated when the authentication was started.</param>
		/// <param name="request">Provides the client's certificate and the result of the signature operation.</param>
		[RestrictTransaction(TransactionTypes.CertificateAuthentication)]
		[HttpPost]
		[Route("Api/Authentications/{tokenValue}/SignedBytes")]
		[ResponseType(typeof(AuthenticationsPostSignedBytesResponse))]
		public async Task<IHttpActionResult> PostSignedBytes(string tokenValue, AuthenticationsPostSignedBytesRequest request)
		{
			// Null-conditional access keeps this log line from throwing when the request body or
			// its arrays are missing.
			logger.Debug(string.Format(
				"Action started: POST Api/Authentications/{{tokenValue}}/SignedBytes -- tokenId: {0}, certificateLen: {1}, signatureLen: {2}",
				Token.GetId(tokenValue), request?.Certificate?.Length, request?.Signature?.Length
			));

			try
			{

				Token token;
				// A token that cannot be parsed is reported as a not-found authentication rather
				// than surfacing the parse error.
				try
				{
					token = new Token(tokenValue);
				}
				catch
				{
					throw RestServerResourceNotFoundException.Create(Entities.SignatureHash, General.Authentication, tokenValue);
				}

				var user = await GetApplicationUserAsync();

				// The lookup takes both the parsed token and the caller's Id.
				var authProcess = await OwinDbContext.GetAuthProcessAsync(token, user.Id);

				// The user's CA store combined with the stored security context gives the trust
				// arbitrator used for certificate validation.
				var caStore = OwinDbContext.GetCAStore(user.Id);
				var trustArbitrator = authProcess.SecurityContext.GetTrustArbitrator(caStore);
				var validationOptions = new CertificateValidationOptions(trustArbitrator);
				// When the start request asked to ignore unknown revocation status, a failed
				// revocation check becomes a warning instead of an error.
				if (authProcess.PolicyOptions?.IgnoreRevocationStatusUnknown == true)
				{
					validationOptions.SetFailureLevel(ValidationItemTypes.CertificateNotRevoked, ValidationFailureLevels.Warning);
				}

				// The pseudo store is seeded with the nonce saved at start, and that same nonce is
				// passed to Complete.
				var nonceStore = new PseudoNonceStore(authProcess.Nonce);
				var pkiAuthentication = new PKCertificateAuthentication(nonceStore);

				PKCertificate certificate;
				// Complete checks the signature over the nonce and validates the certificate; the
				// certificate may come back null, which the response below handles.
				var validationResults = pkiAuthentication.Complete(
					authProcess.Nonce, request.Certificate, request.Signature, validationOptions, out certificate);

				// Both outcomes are recorded as a certificate-authentication transaction; failures
				// include a summary of the validation errors.
				if (validationResults.IsValid)
				{
					ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.CertificateAuthentication, true,
						string.Format("Successfully authenticated {0}", Util.GetCertificateDescription(certificate)), null);
				}
				else
				{
					ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.CertificateAuthentication, false,
						string.Format("Authentication of {0} failed: {1}",
							Util.GetCertificateDescription(certificate), Util.GetErrorsSummary(validationResults)),
						null);
				}

				// Delete the auth process, as it should be used only once.
				Authentication.Remove(OwinDbContext, authProcess);

				var response = new AuthenticationPostResponse
				{
					Certificate = certificate != null ? ModelConversions.ToModel(certificate) : null,
					ValidationResults = ModelConversions.ToModel(validationResults)
				};

				Event.InsertSuccess(
					OwinDbContext, UserId, Operations.VerifyCertificateAuthentication, ClientLibHeader,
					"validation results: {0}", validationResults
				);

				// Persists the transaction, the removal of the process and the event in one save.
				await OwinDbContext.SaveChangesAsync();

				logger.Trace(string.Format(
					"Action ended: POST Api/Authentications/{{tokenValue}}/SignedBytes -- tokenId: {0}",
					Token.GetId(tokenValue))
				);

				return Ok(response);
			}
			catch (Exception ex)
			{
				await Event.InsertDirectExceptionAsync(UserId, Operations.VerifyCertificateAuthentication, ClientLibHeader, ex);
				throw;
			}
		}


		/// <summary>
		/// Completes an authentication by using the client-side signature.
		/// </summary>
		/// <param name="tokenValue">Token generated when the authentication was started.</param>
		[RestrictTransaction(TransactionTypes.CertificateAuthentication)]
		[HttpPost]
		[Route("Api/Authentications/{tokenValue}/Finalize")]
		[ResponseType(typeof(AuthenticationsPostSignedBytesResponse))]
		public async Task<IHttpActionResult> Finalize(string tokenValue)
		{
			logger.Debug(string.Format(
				"Action started: POST Api/Authentications/{{tokenValue}}/Finalize -- tokenId: {0}",
				Token.GetId(tokenValue)
			));

			try
			{

				Token token;
				try
				{
					token = new Token(tokenValue);
				}
				catch
				{
					throw RestServerResourceNotFoundException.Create(Entities.SignatureHash, General.Authentication, tokenValue);
				}

				var user = await GetApplicationUserAsync();

				var authProcess = await OwinDbContext.GetAuthProcessAsync(token, user.Id);

				var clientSideSignature = authProcess.ClientSideSignature;

				// Finalize uses the signature and certificate content already stored on the
				// client-side signature record, so both must be set; either missing raises
				// SignatureNotSet.
				if (clientSideSignature.Signature == null)
				{
					throw new TelreToException(ErrorCodes.SignatureNotSet);
				}
				if (clientSideSignature.CertificateContent == null)
				{
					throw new TelreToException(ErrorCodes.SignatureNotSet, "The client's signature was set, but not his certificate content");
				}

				var caStore = OwinDbContext.GetCAStore(user.Id);
				var trustArbitrator = authProcess.SecurityContext.GetTrustArbitrator(caStore);
				var validationOptions = new CertificateValidationOptions(trustArbitrator);
				if (authProcess.PolicyOptions?.IgnoreRevocationStatusUnknown == true)
				{
					validationOptions.SetFailureLevel(ValidationItemTypes.CertificateNotRevoked, ValidationFailureLevels.Warning);
				}

				var nonceStore = new PseudoNonceStore(authProcess.Nonce);
				var pkiAuthentication = new PKCertificateAuthentication(nonceStore);

				PKCertificate certificate;
				var validationResults = pkiAuthentication.Complete(
					authProcess.Nonce, clientSideSignature.CertificateContent, clientSideSignature.Signature, validationOptions, out certificate
				);

				if (validationResults.IsValid)
				{
					ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.CertificateAuthentication, true,
						string.Format("Successfully authenticated {0}", Util.GetCertificateDescription(certificate)), null);
				}
				else
				{
					var errors = validationResults.Errors;
					// When the only error is a CertificateValidationTask item with inner results,
					// the summary is built from those inner results, so the message shows the
					// underlying certificate failures instead of the single wrapper item;
					// otherwise the whole result is summarised.
					var errorsSummary = errors.Count == 1 && errors.First().Type == Pki.ValidationItemTypes.CertificateValidationTask &&
										errors.First().InnerValidationResults != null ? Util.GetErrorsSummary(errors.First().InnerValidationResults) : Util.GetErrorsSummary(validationResults);
					ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.CertificateAuthentication, false,
						string.Format("Authentication of {0} failed: {1}",
							Util.GetCertificateDescription(certificate), errorsSummary),
						null);
				}

				// Delete the auth process, as it should be used only once.
				Authentication.Remove(OwinDbContext, authProcess);

				var response = new AuthenticationPostResponse
				{
					Certificate = certificate != null ? ModelConversions.ToModel(certificate) : null,
					ValidationResults = ModelConversions.ToModel(validationResults)
				};

				Event.InsertSuccess(
					OwinDbContext, UserId, Operations.VerifyCertificateAuthentication, ClientLibHeader,
					"validation results: {0}", validationResults
				);

				await OwinDbContext.SaveChangesAsync();

				logger.Trace(string.Format(
					"Action ended: POST Api/Authentications/{{tokenValue}}/Finalize -- tokenId: {0}",
					Token.GetId(tokenValue))
				);

				return Ok(response);
			}
			catch (Exception ex)
			{
				await Event.InsertDirectExceptionAsync(UserId, Operations.VerifyCertificateAuthentication, ClientLibHeader, ex);
				throw;
			}
		}


		[RestrictTransaction(TransactionTypes.CertificateAuthentication)]
		[HttpGet]
		[Route("Api/Authentication")]
		[ResponseType(typeof(AuthenticationGetResponse))]
		public async Task<IHttpActionResult> LegacyGet()
		{
			logger.Debug("Action started: GET Api/Authentication -- userId: " + UserId);
			try
			{
				var user = await GetApplicationUserAsync();

				// This store is built on the database context and user, so the nonce from Start is
				// saved with SaveChanges and returned directly to the client.
				var nonceStore = new ApplicationNonceStore(OwinDbContext, user);
				var nonce = new Pki.PKCertificateAuthentication(nonceStore).Start();

				var response = new AuthenticationGetResponse
				{
					Nonce = nonce
				};

				Event.InsertSuccess(
					OwinDbContext, UserId, Operations.StartCertificateAuthentication, ClientLibHeader
				);

				await OwinDbContext.SaveChangesAsync();

				logger.Trace("Action ended: GET Api/Authentication -- userId: " + UserId);

				return Ok(response);
			}
			catch (Exception ex)
			{
				await Event.InsertDirectExceptionAsync(UserId, Operations.StartCertificateAuthentication, ClientLibHeader, ex);
				throw;
			}
		}



		[RestrictTransaction(TransactionTypes.CertificateAuthentication)]
		[HttpPost]
		[Route("Api/Authentication")]
		[ResponseType(typeof(AuthenticationPostResponse))]
		public async Task<IHttpActionResult> LegacyPost(AuthenticationPostRequest request)
		{
			// Hex form of the nonce is used only in the start and end log lines, with "(null)"
			// when none was sent.
			string nonceHex = request?.Nonce != null ? Util.ConvertToHexString(request.Nonce) : "(null)";

			logger.Debug(string.Format(
				"Action started: POST Api/Authentication -- userId: {0}, nonce: {1}, securityContextId: {2}, certificateLen: {3}, signatureLen: {4}",
				UserId, nonceHex, request?.SecurityContextId, request?.Certificate?.Length, request?.Signature?.Length
			));

			try
			{
				var user = await GetApplicationUserAsync();

				// Unlike the token flow, the security context and revocation flag come from this
				// request, not from a stored process.
				var securityContext = await OwinDbContext.GetSecurityContextAsync(request.SecurityContextId, user.Id);

				var caStore = OwinDbContext.GetCAStore(user.Id);
				var trustArbitrator = securityContext.GetTrustArbitrator(caStore);
				var validationOptions = new CertificateValidationOptions(trustArbitrator);
				if (request.IgnoreRevocationStatusUnknown ?? false)
				{
					validationOptions.SetFailureLevel(ValidationItemTypes.CertificateNotRevoked, ValidationFailureLevels.Warning);
				}

				// A fresh store over the same context and user, against which Complete checks the
				// nonce the client sends back.
				var nonceStore = new ApplicationNonceStore(OwinDbContext, user);
				var pkiAuthentication = new Pki.PKCertificateAuthentication(nonceStore);

				Pki.PKCertificate certificate;
				var validationResults = pkiAuthentication.Complete(
					request.Nonce, request.Certificate, request.Signature, validationOptions, out certificate);

				if (validationResults.IsValid)
				{
					ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.CertificateAuthentication, true,
						string.Format("Successfully authenticated {0}", Util.GetCertificateDescription(certificate)), null);
				}
				else
				{
					ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.CertificateAuthentication, false,
						string.Format("Authentication of {0} failed: {1}",
							Util.GetCertificateDescription(certificate), Util.GetErrorsSummary(validationResults)),
						null);
				}

				var response = new AuthenticationPostResponse
				{
					Certificate = certificate != null ? ModelConversions.ToModel(certificate) : null,
					ValidationResults = ModelConversions.ToModel(validationResults)
				};

				// The event records only whether validation passed, not the full results.
				Event.InsertSuccess(
					OwinDbContext, UserId, Operations.VerifyCertificateAuthentication, ClientLibHeader,
					"ValidationResults.IsValid: {0}", validationResults.IsValid
				);

				await OwinDbContext.SaveChangesAsync();

				logger.Trace("Action ended: POST Api/Authentication -- userId: " + UserId + ", nonce: " + nonceHex);

				return Ok(response);
			}
			catch (Exception ex)
			{
				await Event.InsertDirectExceptionAsync(UserId, Operations.VerifyCertificateAuthentication, ClientLibHeader, ex);
				throw;
			}
		}
	}
}
