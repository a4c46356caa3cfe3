/*
 * Wraps the RAS client calls for ADSS user management: registration with a credential check,
 * registration lookup, key-pair provisioning with CSR retrieval, and OTP-confirmed password
 * recovery and phone changes. Each public method calls RasClientService and turns chosen RAS error
 * codes, read from RasClientException.RasErrorCode, into result values or ApiExceptions. RAS
 * errors that are not handled pass on to the caller unchanged. The OTP flows come in pairs: a
 * Start call makes RAS send the codes, and a Complete call sends them back. Both go through the
 * shared helpers startOtpAuthRequestAsync and completeOtpAuthAsync.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders.Adss;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia;

public class AdssService(RasClientService rasClientService, ILogger<AdssService> logger, IOptions<GeneralConfig> generalConfig)
{
    private readonly RasClientService rasClientService = rasClientService;
    private readonly ILogger<AdssService> logger = logger;
    private readonly IOptions<GeneralConfig> generalConfig = generalConfig;

	/// <summary>
	/// A null result means success, either as a new registration or as an existing user whose
	/// credentials are valid. Only the "already registered" error is caught here, and it leads to a
	/// password check; any other RAS error reaches the caller.
	/// </summary>
	public async Task<AdssAuthenticationFailures?> RegisterUserOrCheckAuthenticationAsync(string userId, string password, string email, string phoneNumber)
    {
		try
		{
			await this.rasClientService.RegisterUserAsync(userId, password, email, phoneNumber);
			// If not error, then the user was just registered and we would have thrown an exception by now, so no authentication failures
			return null;
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.UserIdAlreadyRegistered)
		{
			this.logger.LogDebug(ex, "ADSS RAS User {AdssUserId} was already registered", userId);
            return await this.checkUserAuthenticationAsync(userId, password);
		}
	}

	/// <summary>
	/// Maps the two known authentication errors to failure values and returns null when RAS accepts
	/// the credentials. Other RAS errors propagate, so callers only ever see these two failures or
	/// an exception.
	/// </summary>
	private async Task<AdssAuthenticationFailures?> checkUserAuthenticationAsync(string userId, string password)
	{
		// Check that user credentials are correct
		try
		{
			var authenticationResponse = await this.rasClientService.UserAuthenticationAsync(userId, password);
			// If not error, then the user supplied correct credentials, no authentication failures
			return null;
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.UserIdOrPasswordIsInvalid)
		{
			this.logger.LogDebug(ex, "ADSS RAS User Id ({userId}) with pin ({pin}) cannot authenticate bacause the values are invalid", userId, this.generalConfig.Value.EnableSensitiveDataLogging ? password : "REDACTED");
			return AdssAuthenticationFailures.InvalidUserIdOrPassword;
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.UserStatusIsInactiveOrBlocked)
		{
			this.logger.LogDebug(ex, "ADSS RAS User Id ({userId}) cannot authenticate because user is blocked", userId);
			return AdssAuthenticationFailures.UserIsBlocked;
		}
	}

	/// <summary>
	/// A missing user is not an error here: it gives a model with only UserId set and every other
	/// property at its default. IsActive is true only when RAS reports the Active status.
	/// </summary>
	public async Task<AdssUserRegistrationModel> CheckUserRegistrationAsync(string userId)
	{
		try
		{
			var response = await this.rasClientService.GetUserAsync(userId);
			// If not error, then the user is registered

			return new AdssUserRegistrationModel
			{
				UserId = response.UserId,
				IsRegistered = true,
				IsActive = response.Status == RasUserStatus.Active,
				EmailAddress = response.UserEmail,
				PhoneNumberHint = response.UserMobile.ObfuscatePhoneNumber()
			};
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.UserIdDoesNotExist)
		{
			this.logger.LogDebug(ex, "ADSS RAS User {userId} does not exist", userId);
			return new AdssUserRegistrationModel
			{
				UserId = userId
			};
		}
	}

	/// <summary>
	/// The CSR is requested for the key id actually used, which may carry a numeric suffix, so
	/// callers must store the returned KeyId and not the desired one.
	/// </summary>
	public async Task<(string KeyId, string Csr)> GetOrCreateKeyPairAsync(string userId, string desiredKeyId, string password)
	{
		var keyId = await this.getOrCreateKeyPairAsync(userId, desiredKeyId, password);

		// Get the CSR
		var csrResponse = await rasClientService.GetCsrAsync(userId,
			keyId, password);
		
		return (KeyId: keyId, Csr: csrResponse.Csr);
	}

    private async Task<string> getOrCreateKeyPairAsync(string userId, string desiredKeyId, string password)
	{
        // Builds ten candidates in order; for "sig" these are "sig", "sig-1" up to "sig-9".
        var acceptableKeyIds = Enumerable.Range(0, 10)
            .Select(i => i == 0 ? desiredKeyId : $"{desiredKeyId}-{i}")
            .ToList();

        var userCredentialIds = await this.getUserCredentialIdsAsync(userId);
        // Reuse picks the first candidate in suffix order that the user already holds, not the
        // first credential RAS lists. If "sig-2" and "sig" both exist, "sig" wins.
        var foundKeyId = acceptableKeyIds
            .FirstOrDefault(ekid => userCredentialIds.Contains(ekid));
        if (foundKeyId != null) return foundKeyId;

        var keyCreationExceptions = new List<Exception>();
        // Each candidate is tried in order, and KeyAlreadyExists moves on to the next.
        // KeyLimitReached stops at once with an ApiException, and any other RAS error escapes the
        // loop.
        foreach (var keyId in acceptableKeyIds)
        {
            // Creating a key pair can only be performed if the signer has not already one
            // Generate Key Pair
            try
            {
                await this.rasClientService.GenerateKeyPairAsync(userId, keyId, password);

                return keyId;
            }
            catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.KeyAlreadyExists)
            {
                this.logger.LogDebug(ex, "ADSS key already exists: {KeyId}", keyId);

                keyCreationExceptions.Add(ex);
            }
            catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.KeyLimitReached)
            {
                throw new ApiException(ErrorCodes.KeyLimitReached, $"ADSS license key pair limit reached for user {userId}", new { userId }, ex);
            }
        }

        // Reached only after all ten generation attempts reported KeyAlreadyExists; the collected
        // exceptions are attached.
        throw new Exception($"Failed to generate key '{desiredKeyId}' for user '{userId}' after 10 iterations", new AggregateException(keyCreationExceptions));
	}

	private async Task<List<string>> getUserCredentialIdsAsync(string userId)
	{
		try
		{
			var listCredentialsResponse = await this.rasClientService.ListCredentialsAsync(userId);
			return listCredentialsResponse.CredentialIds;
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.UserCertificateDoesNotExist)
		{
			this.logger.LogDebug(ex, "ADSS RAS User {userId} has no keys", userId);
			return new List<string>();
		}
	}

	public async Task<StartAdssOtpAuthResponse> StartPasswordRecoveryAsync(string userId) =>
		await this.startOtpAuthRequestAsync(userId, async _userId => await this.rasClientService.RecoverUserPasswordAsync(_userId));

	public async Task<CompleteAdssOtpAuthResponse> CompletePasswordRecoveryAsync(string userId, string newPassword, string smsOtp, string emailOtp) =>
		await this.completeOtpAuthAsync(userId, async _userId => await this.rasClientService.RecoverUserPasswordConfirmationAsync(_userId, newPassword, smsOtp, emailOtp));

	/// <summary>
	/// Credentials are checked before any OTP is sent, so a wrong password returns a failure and
	/// RAS is never asked to send codes.
	/// </summary>
	public async Task<StartAdssOtpAuthResponse> StartUpdateUserPhoneAsync(string userId, string newPhoneNumber, string currentPassword)
	{
		// Check if the credentials are correct
		var authenticationFailure = await this.checkUserAuthenticationAsync(userId, currentPassword);
		if (authenticationFailure.HasValue)
		{
			return new StartAdssOtpAuthResponse { Failure = authenticationFailure.Value };
		}

		return await this.startOtpAuthRequestAsync(userId, async _userId => await this.rasClientService.ChangeUserPhoneNumberAsync(_userId, newPhoneNumber));
	}

    public async Task<CompleteUpdateAdssUserPhoneResponse> CompleteUpdateUserPhoneAsync(string userId, string smsOtp, string emailOtp)
    {
        var response = await this.completeOtpAuthAsync(userId, async _userId => await this.rasClientService.ChangeUserPhoneNumberConfirmationAsync(userId, smsOtp, emailOtp));
        if (response.Failure.HasValue)
        {
            return new CompleteUpdateAdssUserPhoneResponse { Failure = response.Failure };
        }

        // Reads the registration again after confirmation, so the returned model reflects the
        // phone change as RAS now stores it.
        var userRegistration = await this.CheckUserRegistrationAsync(userId);

        return new CompleteUpdateAdssUserPhoneResponse
        {
            UserRegistration = userRegistration
        };
    }

	#region Utils

	/// <summary>
	/// Takes the first EMAIL_OTP and SMS_OTP entries from the RAS reply; a missing type leaves its
	/// property null, and the null-conditional skips the phone masking. The filtered catch must
	/// stay before the general one, since the general clause would otherwise map blocked users to
	/// the OTP-sending error.
	/// </summary>
	private async Task<StartAdssOtpAuthResponse> startOtpAuthRequestAsync(string userId, Func<string, Task<List<SentToResponse>>> operationAsync)
	{
		try
		{
			var response = await operationAsync.Invoke(userId);

			return new StartAdssOtpAuthResponse
			{
				SentToEmail = response.FirstOrDefault(r => r.Type == SentToType.EMAIL_OTP)?.SentTo,
				SentToPhone = response.FirstOrDefault(r => r.Type == SentToType.SMS_OTP)?.SentTo.ObfuscatePhoneNumber()
			};
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.UserStatusIsInactiveOrBlocked)
		{
			throw new ApiException(ErrorCodes.AdssUserIsBlocked, "ADSS user is inactive or blocked", new { userId }, ex);
		}
		catch (RasClientException ex)
		{
			throw new ApiException(ErrorCodes.AdssSendUserOtpFailed, "ADSS is not able to send user OTPs", new { userId }, ex);
		}
	}

	/// <summary>
	/// Only an invalid or expired OTP becomes a failure value; every other exception from the
	/// operation propagates.
	/// </summary>
	private async Task<CompleteAdssOtpAuthResponse> completeOtpAuthAsync(string userId, Func<string, Task> operationAsync)
	{
		try
		{
			await operationAsync.Invoke(userId);

			return new CompleteAdssOtpAuthResponse();
		}
		catch (RasClientException ex) when (ex.RasErrorCode == RasErrorCodes.OtpIsInvalidOrExpired)
		{
			this.logger.LogDebug(ex, "OTP for ADSS RAS User {userId} is invalid or expired", userId);
			return new CompleteAdssOtpAuthResponse
			{
				Failure = AdssOtpConfirmationFailures.OtpIsInvalidOrExpired
			};
			
		}
	}

	public Task ImportCertificateAsync(string userId, string keyAlias, byte[] certificate, byte[] certificateP7B)
	{
		return this.rasClientService.ImportCertificateAsync(userId, keyAlias, certificate, certificateP7B);
	}

	#endregion Utils
}
