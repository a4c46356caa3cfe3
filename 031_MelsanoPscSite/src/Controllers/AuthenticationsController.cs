/*
 * Unlocks a managed certificate for use and returns a certificate-usage session string, either
 * through SMS or through OTP. The SMS flow takes three calls in order. The first requests a code
 * and stores an SMS session bound to the device id and user subject. The second verifies the code
 * and updates that stored session. The third takes the PIN or PUK, creates the usage session and
 * deletes the SMS session data. The OTP flow is a single call, made after checking that the user
 * is paired with the certificate and the device with the OTP client. Every endpoint first resolves
 * the calling user and device.
 */
using System;
using System.Threading.Tasks;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api.CodeVerification;
using Melsano.Psc.Api.ManagedCertificates.AuthenticationData;
using Melsano.Psc.Api.OtpClients;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Controllers
{
	[Route("api/authentications")]
	[ApiController]
	public class AuthenticationsController : BusinessController
	{
		private readonly ModelConverter mc;
		private readonly ExceptionBuilder exception;
		private readonly UserService userService;
		private readonly DeviceService deviceService;
		private readonly AuthenticationService authenticationService;
		private readonly CertificateService certificateService;
		private readonly CertificateRepository certificateRepository;
		private readonly SmsAuthenticationSessionService smsAuthenticationSessionService;
		private readonly CertificateUsageSessionService certificateUsageSessionService;
		private readonly IAmpliaCertificateManagementService certificateManagementService;


		public AuthenticationsController(ModelConverter mc, ExceptionBuilder exception, BusinessService businessService, UserService userService, DeviceService deviceService,
			AuthenticationService authenticationService, CertificateService certificateService, CertificateRepository certificateRepository,
			SmsAuthenticationSessionService smsAuthenticationSessionService, CertificateUsageSessionService certificateUsageSessionService, 
			IAmpliaCertificateManagementService certificateManagementService) : base(businessService)
		{
			this.mc = mc;
			this.exception = exception;
			this.userService = userService;
			this.deviceService = deviceService;
			this.authenticationService = authenticationService;
			this.certificateService = certificateService;
			this.certificateRepository = certificateRepository;
			this.smsAuthenticationSessionService = smsAuthenticationSessionService;
			this.certificateUsageSessionService = certificateUsageSessionService;
			this.certificateManagementService = certificateManagementService;
		}

		#region Authentication through SMS code
		[HttpPost("certificates/{certificateId}/sms-authentication-request")]
		public async Task<string> SendSmsCode([FromRoute] Guid certificateId, SmsCodeVerificationRequestData data)
		{
			// The device can be null here, in which case the session is stored with a null device
			// id.
			var (user, device) = await BusinessService.CheckUserDeviceAsync(Request);
		
			var (ampliaSession, sessionId) = await authenticationService.StartSmsAuthenticationAsync(certificateId, data.SignatureForSmsAutofill);
			var session = await smsAuthenticationSessionService.CreateAsync(ampliaSession, sessionId, device?.Id, user.Subject);

			return session;
		}


		[HttpPost("sms-code-verification")]
		public async Task<CodeVerificationModel> CheckSmsCode(SmsCodeVerificationData data)
		{
			var (user, device) = await BusinessService.CheckUserDeviceAsync(Request);

			// This step passes false as the last argument, while the completion step passes true
			// for the same session.
			var (sessionData, ampliaSession) = await smsAuthenticationSessionService.GetAsync(data.SmsAuthenticationSession, device?.Id, user.Subject, false);

			var result = await authenticationService.CheckSmsCodeAsync(ampliaSession, data.Code);

			// This runs only after CheckSmsCodeAsync returns, so if the check throws, the stored
			// session is left unchanged.
			await smsAuthenticationSessionService.UpdateWithCodeVerifiedAsync(sessionData, ampliaSession);

			return mc.ToModel(result, data.SmsAuthenticationSession);
		}


		[HttpPost("complete-sms-authentication")]
		public async Task<string> CompleteSmsConfirmation(SmsAuthenticationData data)
		{
			// The lifetime is validated before any user or session lookup, so a bad value fails at
			// once with MalformedParameters.
			var lifetime = validateLifetime(data);

			var (user, device) = await BusinessService.CheckUserDeviceAsync(Request);

			var (sessionData, ampliaSession) = await smsAuthenticationSessionService.GetAsync(data.SmsAuthenticationSession, device?.Id, user.Subject, true);
			var (ampliaCertificateSession, lifetimeUsed) = await authenticationService.CompleteSmsAuthenticationAsync(sessionData, ampliaSession, data.PinOrPuk, data.IsPuk, lifetime);

			// The device and subject come from the stored SMS session data, not from the current
			// request, and the lifetime is the one the authentication returned, not the one
			// requested.
			var session = await certificateUsageSessionService.CreateAsync(ampliaCertificateSession, lifetimeUsed, sessionData.ManagedCertificateId, sessionData.DeviceId,
				sessionData.Subject);

			// The SMS session data is deleted only after the usage session exists; if creating it
			// throws, the SMS session data remains.
			await smsAuthenticationSessionService.DeleteSessionDataAsync(sessionData);

			return session;
		}
		#endregion

		#region Authentication through OTP
		[HttpGet("otp-clients/{otpClientId}/date")]
		public async Task<OtpClientDateModel> GetDate([FromRoute] Guid otpClientId)
		{
			// The result is discarded; the call is made only for the checks it performs.
			await BusinessService.CheckUserDeviceAsync(Request);

			var dt = await certificateManagementService.GetOtpDateAsync(otpClientId);
			return mc.ToOtpClientDateModel(dt);
		}


		[HttpPost("certificates/{certificateId}/otp-authentication")]
		public async Task<string> AuthenticateWithOtp([FromRoute] Guid certificateId, OtpAuthenticationData data)
		{
			var lifetime = validateLifetime(data);
			var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, true);

			// Both pairing checks run before the certificate is loaded and the OTP value is
			// submitted.
			await userService.EnsureUserIsPairedWithCertificateAsync(user, certificateId);
			await deviceService.EnsureDeviceIsPairedWithOtpClientAsync(device, data.OtpClientId);

			var certificate = await certificateRepository.SelectByIdRequiredAsync(certificateId);
			var (ampliaCertificateSession, lifetimeUsed) = await authenticationService.AuthenticateWithOtpAsync(certificate, data.OtpClientId, data.OtpValue, data.PinOrPuk,
				data.IsPuk, lifetime);
			var session = await certificateUsageSessionService.CreateAsync(ampliaCertificateSession, lifetimeUsed, certificate.ManagedCertificateId,
				device.Id, user.Subject);

			return session;
		}
		#endregion

		/// <summary>
		/// Returns null when no lifetime is given. It rejects zero or negative values: a lifetime
		/// of minus five minutes throws ApiException, while thirty minutes is returned unchanged.
		/// </summary>
		private TimeSpan? validateLifetime(AuthenticationData authenticationData)
		{
			var lifetime = authenticationData.GetLifetime();

			if (lifetime.HasValue && lifetime <= TimeSpan.Zero)
			{
				throw new ApiException(ErrorCodes.MalformedParameters, "Invalid lifetime");
			}

			return lifetime;
		}
	}
}
