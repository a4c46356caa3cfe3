/*
 * Manages user accounts by combining calls to the identity provider behind IGrantIdUserService
 * with local user, device and business records. Sign-in, email-factor checks and password changes
 * turn the provider's failure reasons into API error codes, and any unrecognized reason becomes a
 * plain exception. A valid certificate issue session for an email marks that email as confirmed,
 * both for new accounts and for existing unconfirmed ones. Deletion removes local devices and
 * their tokens, then the local user. In Total deletion mode it also removes the provider account,
 * and a failure there is only logged.
 */
using Grant.Id.Api;
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using Grant.Id.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using UserModel = Grant.Id.Api.Models.UserModel;

namespace Melsano.Psc.Site.Business
{
    public class UserService
    {
        private readonly ILogger<UserService> logger;
        private readonly ExceptionBuilder exception;
        private readonly BusinessService businessService;
        private readonly CertificateIssueSessionService certificateIssueSessionService;
        private readonly DeviceService deviceService;
        private readonly UserRepository userRepository;
        private readonly IGrantIdUserService grantIdUserService;
        private readonly IOptions<AppGeneralConfig> appConfig;
        private readonly IOptions<OidcConfig> oidcConfig;

        public UserService(
            ILogger<UserService> logger,
            ExceptionBuilder exception,
            BusinessService businessService,
            CertificateIssueSessionService certificateIssueSessionService,
            DeviceService deviceService,
            UserRepository userRepository,
            IGrantIdUserService grantIdUserService,
            IOptions<AppGeneralConfig> appConfig,
            IOptions<OidcConfig> oidcConfig)
        {
            this.logger = logger;
            this.exception = exception;
            this.businessService = businessService;
            this.certificateIssueSessionService = certificateIssueSessionService;
            this.deviceService = deviceService;
            this.userRepository = userRepository;
            this.grantIdUserService = grantIdUserService;
            this.appConfig = appConfig;
            this.oidcConfig = oidcConfig;
        }

        /// <summary>
        /// Only IDENTIFIER_NOT_FOUND becomes null; any other provider error propagates to the
        /// caller.
        /// </summary>
        public async Task<UserModel?> GetGrantIdUserAsync(string email)
        {
            try
            {
                return await grantIdUserService.GetUserByIdentifierAsync(email);
            }
            catch (GrantIdApiException ex)
            when (ex.Code == ErrorCode.IDENTIFIER_NOT_FOUND)
            {
                //User not found
                return null;
            }
        }

        /// <summary>
        /// Requests the openid and profile scopes plus the configured API scope. With
        /// throwOnFailure set to false, a failed result is returned for the caller to inspect
        /// instead of throwing.
        /// </summary>
        public async Task<SignInResult> SignInAsync(string email, string password, bool throwOnFailure = true)
        {
            var res = await grantIdUserService.ResourceOwnerPasswordSignInAsync(
                email,
                password,
                scopes: new List<string>
                {
                    "openid",
                    "profile",
                    oidcConfig.Value.ApiName
                });

            // Known reasons map to API errors, so ACCOUNT_LOCKED_OUT becomes ACCOUNT_LOCKED. Any
            // other reason becomes a generic exception that carries the reason text.
            if (!res.Succeeded && throwOnFailure)
            {
                Exception ex;
                switch (res.FailReason)
                {
                    case SignInFailReasons.INVALID_EMAIL_OR_PASSWORD:
                        ex = exception.Api(ErrorCodes.USER_INCORRECT_PASSWORD);
                        break;
                    case SignInFailReasons.ACCOUNT_LOCKED_OUT:
                        ex = exception.Api(ErrorCodes.ACCOUNT_LOCKED);
                        break;
                    case SignInFailReasons.EMAIL_NOT_CONFIRMED:
                        ex = exception.Api(ErrorCodes.USER_NOT_CONFIRMED);
                        break;
                    default:
                        ex = new Exception($"Error during login. Reason: {res.FailReason}");
                        break;
                }
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// Returns whether the email ends up confirmed. An already confirmed user returns true
        /// without checking the session. An unconfirmed user with a valid issue session for that
        /// email is marked verified at the provider, without sending an update email, and returns
        /// true. Otherwise the result is false.
        /// </summary>
        public async Task<bool> ConfirmEmailWithCertificateOrderAsync(UserInfoModel userInfo, string issueSession)
        {
            if (!userInfo.EmailConfirmed &&
                await certificateIssueSessionService.HasValidIssueSessionForEmailAsync(issueSession, userInfo.Email))
            {
                // Confirm email
                var req = new UpdateEmailRequest()
                {
                    Email = userInfo.Email,
                    SendUpdateEmail = false,
                    IsEmailVerified = true
                };
                await grantIdUserService.UpdateUserEmailAsync(req, userInfo.Id);
                return true;
            }

            return userInfo.EmailConfirmed;
        }

        /// <summary>
        /// Loads the provider's user info for the access token, turns its claims into a principal,
        /// registers that principal locally and returns its subject claim.
        /// </summary>
        public async Task<string> RegisterNewUserAsync(SignInResult result)
        {
            var info = await grantIdUserService.GetUserInfoAsync(result.AccessToken);

            var claims = info.Claims.ConvertAll(c => new Claim(c.Name, c.Value));

            var identity = new ClaimsIdentity(claims);

            var principal = new ClaimsPrincipal(identity);

            await businessService.RegisterUserAsync(principal);

            return OAuthClaims.GetSubject(principal);
        }

        /// <summary>
        /// The email doubles as the display name. The account is created as already confirmed only
        /// when the issue session is valid for that same email.
        /// </summary>
        public async Task<string> CreateNewUserAsync(
            string email,
            string password,
            string issueSession)
        {
            // Create user
            var createUserRequest = new ApplicationCreateUserRequest
            {
                Name = email,
                Email = email,
                Password = password,
                IsEmailConfirmed = await certificateIssueSessionService.HasValidIssueSessionForEmailAsync(issueSession, email)
            };

            var res = await grantIdUserService.CreateUserAsync(createUserRequest);

            // The local record uses the provider's new user id as its Subject, which links the two
            // records.
            await businessService.CreateUserAsync(new UserData
            {
                Name = createUserRequest.Name,
                EmailAddress = createUserRequest.Email,
                Subject = res.Id
            });

            return res.Id;
        }

        public async Task<UserEmailFactorVerificationResponse> CheckEmailConfirmationAsync(
            string userId,
            UserEmailFactorVerificationRequest data,
            bool ensureIsVerified = true)
        {
            var res = await grantIdUserService.CheckEmailFactorAsync(userId, data);

            // Only an unverified result is checked. A null Lockout gives MISSING_LOCKOUT_OBJECT, 2
            // attempts left gives WRONG_2FA_CODE with AttemptsLeft = 2, and 0 or fewer gives
            // ACCOUNT_LOCKED. With ensureIsVerified set to false, the result is returned
            // unchanged.
            if (ensureIsVerified && !res.IsVerified)
            {
                if (res.Lockout == null)
                    throw exception.Api(ErrorCodes.MISSING_LOCKOUT_OBJECT);
                else if (res.Lockout.AttemptsLeft > 0)
                    throw exception.Api(ErrorCodes.WRONG_2FA_CODE, new { AttemptsLeft = res.Lockout.AttemptsLeft });
                else
                    throw exception.Api(ErrorCodes.ACCOUNT_LOCKED);
            }

            return res;
        }

        /// <summary>
        /// Sets the new password without asking for the current one; the user is identified only by
        /// the recovery session's UserId.
        /// </summary>
        public async Task<PasswordUpdateResult> RecoverAccountPasswordAsync(
            AccountRecoverySessionData sessionData,
            string newPassword)
        {
            var passwordSetResult = await grantIdUserService.SetPasswordAsync(sessionData.UserId, newPassword);

            ensurePasswordUpdateResultSuccess(passwordSetResult);

            return passwordSetResult;
        }

        /// <summary>
        /// Unlike recovery, this path needs the current password, whose rejection maps to
        /// USER_INCORRECT_PASSWORD.
        /// </summary>
        public async Task<PasswordUpdateResult> PasswordResetAsync(
              string userId,
              string currentPassword,
              string newPassword)
        {
            var res = await grantIdUserService.ResetPasswordAsync(userId, currentPassword, newPassword);

            ensurePasswordUpdateResultSuccess(res);

            return res;
        }

        /// <summary>
        /// Shared by both password paths. It returns quietly on success, maps the two known failure
        /// reasons to API errors and turns any other reason into a generic exception.
        /// </summary>
        private void ensurePasswordUpdateResultSuccess(PasswordUpdateResult res)
        {
            if (res.Succeeded) return;

            Exception ex;
            switch (res.FailReason)
            {
                case PasswordUpdateFailReasons.INVALID_CURRENT_PASSWORD:
                    ex = exception.Api(ErrorCodes.USER_INCORRECT_PASSWORD);
                    break;
                case PasswordUpdateFailReasons.INVALID_NEW_PASSWORD:
                    ex = exception.Api(ErrorCodes.INVALID_NEW_PASSWORD);
                    break;
                default:
                    ex = new Exception($"Error during password update. Reason: {res.FailReason}");
                    break;
            }

            throw ex;
        }

        /// <summary>
        /// Throws CERTIFICATE_NOT_ASSOCIATED_WITH_USER unless the repository reports a pairing
        /// between this user id and the certificate.
        /// </summary>
        public async Task EnsureUserIsPairedWithCertificateAsync(Entities.User user, Guid certificateId)
        {
            var userHasCertificate = await userRepository.IsUserPairedWithCertificateAsync(user.Id, certificateId);
            if (!userHasCertificate)
                throw exception.Api(ErrorCodes.CERTIFICATE_NOT_ASSOCIATED_WITH_USER);
        }

        public async Task DeleteUserAsync(Entities.User user)
        {
            // The signed-in agent comes without its devices: load the user with them.
            user = await userRepository.SelectBySubjectWithDevicesAsync(user.Subject);
            // The loop iterates over a copy, so changes to user.Devices made while deleting cannot
            // disturb it. Each device is deleted and its tokens for this subject are revoked.
            var devices = new List<Entities.Device>(user.Devices);
            foreach (var device in devices)
            {
                await deviceService.DeleteDeviceAsync(device, false);
                await deviceService.RevokeTokensAsync(user.Subject, device, false);
            }

            await userRepository.DeleteAsync(user, true);

            // The remote account is deleted only in Total mode. Any exception is logged with
            // GrantIdUserDeletionFailed and not rethrown, so the local deletion above stands.
            if (appConfig.Value.AccountDeletionMode == AccountDeletionModes.Total)
            {
                try
                {
                    await grantIdUserService.DeleteUserAsync(user.Subject);
                }
                catch (Exception ex)
                {
                    logger.LogError(EventIds.GrantIdUserDeletionFailed, ex,
                        "Error deleting user on GrantID -- userId: {UserId}, subject: {Subject}", user.Id, user.Subject);
                }
            }
        }
    }
}
