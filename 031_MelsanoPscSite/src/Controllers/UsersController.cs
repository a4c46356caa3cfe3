/*
 * Handles user accounts: status lookup, login, registration, email confirmation, account recovery,
 * password change and deletion. Anonymous endpoints first run HumanUserValidator.EnsureAsync on
 * the request. Login and registration also re-initialize the business service with no agent before
 * signing in. Identity work goes through UserService and the Grant.Id user service, and a device
 * sent with the request is linked by DeviceService to the new access and refresh token keys.
 * Recovery takes two calls: a verified code creates a session id bound to the subject and the app
 * check token's subject, and the recovery call redeems then deletes it.
 */
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using Grant.Id.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Api.CodeVerification;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Site.Controllers;

[Route("api/users")]
[ApiController]
public class UsersController : BusinessController
{
    private readonly ModelConverter mc;
    private readonly ExceptionBuilder exception;
    private readonly IGrantIdUserService grantIdUserService;
    private readonly UserService userService;
    private readonly DeviceService deviceService;
    private readonly AccountRecoverySessionService accountRecoverySessionService;
    private readonly HumanUserValidator humanUserValidator;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;

    public UsersController(BusinessService businessService,
                                    ExceptionBuilder exception,
                                    ModelConverter mc,
                                    IGrantIdUserService grantIdUserService,
                                    UserService userService,
                                    DeviceService deviceService,
                                    AccountRecoverySessionService accountRecoverySessionService,
                                    HumanUserValidator humanUserValidator,
                                    IOptions<AppGeneralConfig> appGeneralConfig) : base(businessService)
    {
        this.mc = mc;
        this.exception = exception;
        this.grantIdUserService = grantIdUserService;
        this.userService = userService;
        this.deviceService = deviceService;
        this.accountRecoverySessionService = accountRecoverySessionService;
        this.humanUserValidator = humanUserValidator;
        this.appGeneralConfig = appGeneralConfig;
    }

    /// <summary>
    /// Anonymous apart from the app check; the email must be present, and whatever
    /// GetGrantIdUserAsync returns for it is converted to the status model.
    /// </summary>
    [AllowAnonymous]
    [HttpGet("status")]
    public async Task<UserStatusModel> CheckStatus([FromQuery, Required] string email)
    {
        // Validate app check token
        await this.humanUserValidator.EnsureAsync(this.Request);

        // Find user
        var user = await this.userService.GetGrantIdUserAsync(email);

        // Convert to model
        return this.mc.ToUserStatusModel(user);
    }

    /// <summary>
    /// Order matters: human check, agent reset, then a sign-in that throws on failure.
    /// RegisterNewUserAsync follows so a first login creates the local user record, and the subject
    /// it returns drives the remaining calls.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("login")]
    public async Task<UserLoginModel> Login(UserLoginData request)
    {
        // Validate app check token
        await this.humanUserValidator.EnsureAsync(this.Request);

        // Ignore request agent
        await this.ignoreRequestAgentAsync();

        // Sign in
        var res = await this.userService.SignInAsync(request.Email, request.Password, throwOnFailure: true);

        // Must ensure that user is created in the database (first login)
        var sub = await this.userService.RegisterNewUserAsync(res);

        // The freshly fetched user info and the request's certificate issue session decide whether
        // the email gets confirmed here. That result, not the stored flag, is what the returned
        // model reports.
        var userInfo = await this.grantIdUserService.GetUserAsync(sub);
        // Confirm the email if the link matches user certificate and issuance session
        var isEmailConfirmed = await this.userService.ConfirmEmailWithCertificateOrderAsync(userInfo, request.CertificateIssueSession);

        // Link device
        var device = request.Device is not null
                ? await this.deviceService.RegisterDeviceLoginAsync(sub,
                        request.Device,
                        res.AccessTokenKey,
                        res.RefreshTokenKey)
                : null;

        // Convert and return
        return this.mc.ToUserLoginModel(res, device, isEmailConfirmed);
    }

    /// <summary>
    /// Reuses the v1 login. Three known failure codes come back as a Failure value in a normal
    /// response instead of an error.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("/api/v2/users/login")]
    public async Task<UserLoginResponse> Login2(UserLoginData request)
    {
        // Only the three ApiException codes below are caught; any other exception, including other
        // ApiException codes, still propagates to the caller.
        try
        {
            // Return original response
            var res = await this.Login(request);
            return new UserLoginResponse { User = res, };
        }
        catch (ApiException ex) when (ex.ErrorCode == ErrorCodes.UserNotFound)
        {
            // UserNotFound is reported as EmailOrPasswordIncorrect rather than as a missing
            // account.
            return new UserLoginResponse { Failure = UserLoginFailures.EmailOrPasswordIncorrect, };
        }
        catch (ApiException ex) when (ex.ErrorCode == ErrorCodes.PasswordDisabled)
        {
            // A PasswordDisabled error keeps its own failure value, so the v2 caller can tell it
            // apart from wrong credentials.
            return new UserLoginResponse { Failure = UserLoginFailures.PasswordDisabled, };
        }
        catch (ApiException ex) when (ex.ErrorCode == ErrorCodes.UserIsLockedOut)
        {
            // A locked-out user is reported as TooManyRequests.
            return new UserLoginResponse { Failure = UserLoginFailures.TooManyRequests, };
        }
    }

    /// <summary>
    /// Creates the account with the request's certificate issue session, then signs in with the
    /// same credentials to obtain token keys for the response and device link.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("registration")]
    public async Task<UserRegistrationModel> Registration(UserRegistrationData request)
    {
        // Validate app check token
        await this.humanUserValidator.EnsureAsync(this.Request);

        // Ignore request agent
        await this.ignoreRequestAgentAsync();

        // Create user
        var sub = await this.userService.CreateNewUserAsync(request.Email, request.Password, request.CertificateIssueSession);

        // Must sign in because database creation of key is async
        var res = await this.userService.SignInAsync(request.Email, request.Password, throwOnFailure: true);

        // EmailConfirmed is read from this Grant.Id record fetched after creation and passed
        // through to the registration model.
        var userInfo = await this.grantIdUserService.GetUserAsync(sub);

        // Link device
        var device = request.Device is not null
                    ? await this.deviceService.RegisterDeviceLoginAsync(sub,
                            request.Device,
                            res!.AccessTokenKey,
                            res.RefreshTokenKey)
                    : null;

        return this.mc.ToUserRegistrationModel(res, device, sub, userInfo.EmailConfirmed);
    }

    /// <summary>
    /// Calling InitializeAsync with a null agent and the current subscription resets the business
    /// service's agent. Login and registration call this before any user-service work.
    /// </summary>
    private Task ignoreRequestAgentAsync() => this.BusinessService.InitializeAsync(agent: null, this.RequestSubscription);

    /// <summary>
    /// The subject comes from the caller's token. IgnoreIfAlreadyConfirmed is true here, whereas
    /// the anonymous recovery request sends false for the same factor request.
    /// </summary>
    [HttpPost("email-confirmation-request")]
    public async Task<CodeVerificationSentModel> SendEmailConfirmation()
    {
        // Get subject from token
        // Send code
        var sent = await this.grantIdUserService.SendEmailFactorRequestAsync(
            OAuthClaims.GetSubject(this.User), 
            new UserEmailFactorRequest
            {
                IgnoreIfAlreadyConfirmed = true, 
            });
        return this.mc.ToModel(sent);
    }

    /// <summary>
    /// The v1 route passes ensureIsVerified true and the v2 route passes false; the difference is
    /// handled inside UserService.CheckEmailConfirmationAsync.
    /// </summary>
    [HttpPost("email-confirmation-verification")]
    public Task<CodeVerificationModel> CheckEmailConfirmation(EmailCodeVerificationData data)
        => checkEmailConfirmationAsync(data, ensureIsVerified: true);

    [HttpPost("/api/v2/users/email-confirmation-verification")]
    public Task<CodeVerificationModel> CheckEmailConfirmation2(EmailCodeVerificationData data)
        => checkEmailConfirmationAsync(data, ensureIsVerified: false);

    /// <summary>
    /// The signed-in confirmation check sends IgnoreLockout true, while the anonymous recovery
    /// check below sends false.
    /// </summary>
    private async Task<CodeVerificationModel> checkEmailConfirmationAsync(EmailCodeVerificationData data, bool ensureIsVerified)
    {
        var request = new UserEmailFactorVerificationRequest
        {
            Code = data.Code,
            IgnoreLockout = true,
        };
        // Get subject from token
        // Check code
        var sent = await this.userService.CheckEmailConfirmationAsync(OAuthClaims.GetSubject(this.User), request, ensureIsVerified);

        return this.mc.ToModel(sent, accountRecoverySession: null);
    }

    [AllowAnonymous]
    [HttpPost("recovery-request")]
    public async Task<CodeVerificationSentModel> SendRecoveryEmail(AccountRecoveryCodeVerificationRequestData data)
    {
        // Validate app check token
        await this.humanUserValidator.EnsureAsync(this.Request);

        // Send code
        var sent = await this.grantIdUserService.SendEmailFactorRequestAsync(data.Subject, new UserEmailFactorRequest
        {
            IgnoreIfAlreadyConfirmed = false,
        });
        // The sent-code result is converted the same way as for email confirmation, with no
        // recovery session involved.
        return this.mc.ToModel(sent);
    }

    /// <summary>
    /// The v1 and v2 recovery checks differ only in ensureIsVerified, true here and false in the v2
    /// route.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("recovery-verification")]
    public Task<CodeVerificationModel> CheckRecoveryEmail(AccountRecoveryCodeVerificationData data)
        => checkRecoveryEmailAsync(data, true);

    [AllowAnonymous]
    [HttpPost("/api/v2/users/recovery-verification")]
    public Task<CodeVerificationModel> CheckRecoveryEmail2(AccountRecoveryCodeVerificationData data)
        => checkRecoveryEmailAsync(data, false);

    /// <summary>
    /// The app check token returned by EnsureAsync matters here: its payload subject, possibly
    /// null, is bound into the recovery session, and Recovery must present a matching one.
    /// </summary>
    private async Task<CodeVerificationModel> checkRecoveryEmailAsync(AccountRecoveryCodeVerificationData data, bool ensureIsVerified)
    {
        // Validate app check token
        var appCheckToken = await this.humanUserValidator.EnsureAsync(this.Request);

        // IgnoreLockout is false, so failed code attempts on this anonymous path stay subject to
        // lockout handling in the user service.
        var request = new UserEmailFactorVerificationRequest
        {
            Code = data.Code,
            IgnoreLockout = false,
        };

        // Check code
        var res = await this.userService.CheckEmailConfirmationAsync(data.Subject, request, ensureIsVerified);

        // If user is verified, save session
        string? accountRecoverySessionId = res.IsVerified
                                    ? await this.accountRecoverySessionService.CreateAsync(data.Subject, appCheckToken?.Payload?.Sub)
                                    : null;
        // Return
        return this.mc.ToModel(res, accountRecoverySessionId);
    }

    /// <summary>
    /// The session is looked up with the app check subject used when it was created. The password
    /// is reset, then the session is deleted whether or not the reset succeeded, though not if the
    /// reset throws.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("recovery")]
    public async Task<UserRecoveryModel> Recovery(UserRecoveryData request)
    {
        // Validate app check token
        var appCheckToken = await this.humanUserValidator.EnsureAsync(this.Request);

        // Recover account session
        var sessionData = await this.accountRecoverySessionService.GetAsync(request.AccountRecoverySession, appCheckToken?.Payload?.Sub);

        // Reset password
        var res = await this.userService.RecoverAccountPasswordAsync(sessionData, request.NewPassword);

        // Delete the session because it's a one time use Id
        await this.accountRecoverySessionService.DeleteSessionDataAsync(sessionData);

        // Only the Succeeded flag of the reset result reaches the response model.
        return this.mc.ToUserRecoveryModel(res.Succeeded);
    }

    /// <summary>
    /// Unlike the signature endpoints, this does not require a valid device. The caller must supply
    /// the current password alongside the new one, and only Succeeded is returned.
    /// </summary>
    [HttpPost("password-reset")]
    public async Task<UserRecoveryModel> PasswordReset(UserPasswordResetData request)
    {
        // Requester user
        var (user, _) = await this.BusinessService.CheckUserDeviceAsync(this.Request, ensureValidDevice: false);

        // Reset password
        var res = await this.userService.PasswordResetAsync(user.Subject, request.CurrentPassword, request.NewPassword);
        return this.mc.ToUserRecoveryModel(res.Succeeded);
    }

    /// <summary>
    /// The configuration check runs first, so with deletion disabled no user lookup or password
    /// check happens.
    /// </summary>
    [HttpPost("deletion")]
    public async Task<UserDeletionResponse> UserDeletion(UserDeletionData request)
    {
        if (this.appGeneralConfig.Value.AccountDeletionMode == AccountDeletionModes.Disabled)
            throw this.exception.Api(ErrorCodes.UserDeletionDisabled);

        // Get user
        (var user, _) = await this.BusinessService.CheckUserDeviceAsync(this.Request, ensureValidDevice: false);

        // Validate if password is correct
        var res = await this.userService.SignInAsync(user.EmailAddress, request.Password, throwOnFailure: false);
        // The password is re-checked with throwOnFailure false, so a wrong password returns a
        // mapped failure reason instead of an exception and nothing is deleted.
        if (!res.Succeeded)
            return this.mc.ToUserDeletionResponseModel(Utils.ToUserDeletionFailures(res.FailReason));

        // Delete user
        await this.userService.DeleteUserAsync(user);

        // A null failure in the response signals that the account was deleted.
        return this.mc.ToUserDeletionResponseModel(failure: null);
    }
}
