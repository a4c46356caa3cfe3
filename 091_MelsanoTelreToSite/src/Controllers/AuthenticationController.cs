/*
 * Exposes certificate-based sign-in over HTTP through three route families: v2 routes under
 * api/v2/authentication, the token-based /Api/Authentications routes and the nonce-based
 * /Api/Authentication routes. Each family pairs a prepare call, which returns data for the client
 * to sign, with a completion call that has CertificateAuthenticationService check the result.
 * ModelConverter turns the service's certificates and validation results into API models. In v2
 * the server-side state travels through the client, wrapped by ASP.NET Core Data Protection, while
 * the older routes find their state again by token or nonce.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Api.Authentications;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Classes;
using Melsano.Pki;
using Melsano.TelreTo.Site.Services.RemoteSignature;

namespace Melsano.TelreTo.Site.Controllers
{
	[DocumentedApi]
	[Route("api/v2/authentication")]
	[ApiController]
	public class AuthenticationController : ControllerBase
	{
		private readonly CertificateAuthenticationService certificateAuthenticationService;
		private readonly ModelConverter modelConverter;
		private readonly IDataProtectionProvider dataProtectionProvider;

		public AuthenticationController(
			CertificateAuthenticationService certificateAuthenticationService,
			ModelConverter modelConverter,
			IDataProtectionProvider dataProtectionProvider)
		{
			this.certificateAuthenticationService = certificateAuthenticationService;
			this.modelConverter = modelConverter;
			this.dataProtectionProvider = dataProtectionProvider;
		}

		[RequirePermission(Permissions.AuthenticationRequestStarting)]
		[HttpPost]
		public async Task<PrepareAuthenticationResponse> Prepare(
			PrepareAuthenticationRequest request)
		{
			// The service returns both the data to sign and an opaque state that Complete needs
			// later.
			var rsParamsAndState = await certificateAuthenticationService.PrepareAsync(
				request.SecurityContextId,
				request.IgnoreRevocationStatusUnknown);

			// The same ToSign value is returned twice, once as the current model and once in its
			// legacy hash form.
			return new PrepareAuthenticationResponse
			{
				ToSign = modelConverter.ToModel(rsParamsAndState.ToSign),
				ToSignHash = modelConverter.ToLegacyModel(rsParamsAndState.ToSign),
				State = getStateProtector().Protect(rsParamsAndState.State),
			};
		}

		[HttpPost("completion")]
		public async Task<CompleteAuthenticationResponse> Complete(
			CompleteAuthenticationRequest request)
		{
			// This reverses the Protect call in Prepare. Data Protection only unprotects payloads
			// made under the same purpose, so getStateProtector must build an identical protector
			// each time.
			var state = getStateProtector().UnprotectExternal(request.State);

			var (failure, cert, validationResults) = await certificateAuthenticationService.CompleteAsync(
				state,
				request.Certificate,
				request.Signature);

			// Success depends only on failure being null. Certificate and validation results are
			// passed through whenever the service returned them, even alongside a failure.
			return new CompleteAuthenticationResponse
			{
				Success = failure == null,
				Failure = failure,
				Certificate = cert != null ? modelConverter.ToModel(cert) : null,
				ValidationResults = validationResults != null ? modelConverter.ToModel(validationResults) : null,
			};
		}

		/// <summary>
		/// The route template starts with a slash, so ASP.NET Core ignores the controller's
		/// api/v2/authentication prefix and serves it at the absolute path.
		/// </summary>
		[RequirePermission(Permissions.AuthenticationRequestStarting)]
		[HttpPost("/Api/Authentications")]
		public async Task<AuthenticationsPostResponse> PrepareV1(AuthenticationsPostRequest request)
		{
			var (token, rsParams) = await certificateAuthenticationService.LegacyPrepareAsync(request.SecurityContextId, request.IgnoreRevocationStatusUnknown);

			return new AuthenticationsPostResponse
			{
				Token = token,
				DigestAlgorithmOid = rsParams.SignatureAlgorithm.DigestAlgorithm.Oid,
				ToSignHash = rsParams.Hash,
				ToSignData = rsParams.Data,
			};
		}

		/// <summary>
		/// No certificate or signature arrives here, so completion works only from the state tied
		/// to the token.
		/// </summary>
		[HttpPost("/Api/Authentications/{token}/Finalize")]
		public async Task<AuthenticationPostResponse> CompleteV1(
			string token)
		{
			var state = await certificateAuthenticationService.GetOrCreateStateFromTokenAsync(token);

			var (cert, validationResults) = await certificateAuthenticationService.CompleteV1Async(state);

			return new AuthenticationPostResponse
			{
				Certificate = cert != null ? modelConverter.ToModel(cert) : null,
				ValidationResults = validationResults != null ? modelConverter.ToModel(validationResults) : null,
			};
		}

		/// <summary>
		/// Uses the same token lookup as CompleteV1, but the client supplies the certificate and
		/// signature in the body.
		/// </summary>
		[HttpPost("/Api/Authentications/{token}/SignedBytes")]
		public async Task<AuthenticationsPostSignedBytesResponse> CompleteV1WithoutDirectCommunication(
			string token,
			AuthenticationsPostSignedBytesRequest request)
		{
			var state = await certificateAuthenticationService.GetOrCreateStateFromTokenAsync(token);

			var (cert, validationResults) = await certificateAuthenticationService.CompleteV1Async(state, request.Certificate, request.Signature);

			return new AuthenticationsPostSignedBytesResponse
			{
				Certificate = cert != null ? modelConverter.ToModel(cert) : null,
				ValidationResults = validationResults != null ? modelConverter.ToModel(validationResults) : null,
			};
		}

		/// <summary>
		/// The oldest flow hands out only a nonce, which CompleteV0 later uses to find the state.
		/// </summary>
		[RequirePermission(Permissions.AuthenticationRequestStarting)]
		[HttpGet("/Api/Authentication")]
		public async Task<AuthenticationGetResponse> PrepareV0()
		{
			var nonce = await certificateAuthenticationService.LegacyPrepareAsync();

			return new AuthenticationGetResponse { Nonce = nonce, };
		}

		[DocumentedApi]
		[HttpPost("/Api/Authentication")]
		public async Task<AuthenticationPostResponse> CompleteV0(
			AuthenticationPostRequest request)
		{
			// State is fetched by nonce, and the whole request, not selected fields, goes to
			// CompleteV0Async.
			var state = await certificateAuthenticationService.GetRemoteStateAsync(request.Nonce);

			var (cert, validationResults) = await certificateAuthenticationService.CompleteV0Async(state, request);

			return new AuthenticationPostResponse
			{
				Certificate = cert != null ? modelConverter.ToModel(cert) : null,
				ValidationResults = validationResults != null ? modelConverter.ToModel(validationResults) : null,
			};
		}

		/// <summary>
		/// A new protector is built on every call; Prepare and Complete share state only because
		/// both use this same factory.
		/// </summary>
		private IDataProtector getStateProtector() => dataProtectionProvider.CreateAuthenticationStateProtector();
	}
}
