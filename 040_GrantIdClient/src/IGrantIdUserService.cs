/*
 * Declares the contract callers use for user management, sign-ins and token checks, so a caller
 * can swap in another implementation without changing call sites. Default argument values apply
 * from the type a call is made through. Here the offset-taking GetUsersAsync and QueryUsersAsync
 * overloads have no default offset, so calls through this interface choose between overloads by
 * how many arguments are given.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Grant.Id.Client
{
    /// <summary>
    /// Grant.Id User Service: users, claims, passwords, tokens and resource owner sign-ins.
    /// The members are those DisabledGrantIdUserService implements. The overloads taking a page
    /// offset have no default for it here, so a call without one picks the overload without offset.
    /// </summary>
    public interface IGrantIdUserService
    {
        /// <summary>
        /// Defaults here are page size 10 and offset 0; filters left null are passed on as null.
        /// </summary>
        Task<List<UserModel>> BulkLookupUsersAsync(BulkLoookupUsersRequest request, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null);
        Task<ApplicationCreateUserResponse> CreateOrUpdateUserAsync(ApplicationCreateUserRequest request);
        Task<CreateUsersResponse> CreateOrUpdateUsersAsync(IEnumerable<ApplicationCreateUserRequestBatch> request);
        Task<ApplicationCreateUserResponse> CreateUserAsync(ApplicationCreateUserRequest request);
        Task CreateUserClaimAsync(string userId, ClaimModel claim);
        Task DeleteClaimFromUserAsync(string userId, int userClaimId);
        Task DeleteUserAsync(string userId);
        Task<UserGenerateSetPasswordUrlResponse> GenerateSetPasswordUrlAsync(string userId, string returnUrl, int? expirationInMinutes = null);
        /// <summary>
        /// Returns raw bytes, not text or JSON.
        /// </summary>
        Task<byte[]> GetChallenge();
        Task<UserInfoModel> GetUserAsync(string userId);
        Task<UserModel> GetUserByIdentifierAsync(string identifier);
        Task<List<UserClaimModel>> GetUserClaimsAsync(string userId);
        /// <summary>
        /// Takes a user's access token rather than a user id; implementations query the
        /// authorization server with it.
        /// </summary>
        Task<UserInfoResponse> GetUserInfoAsync(string accessToken);
        Task<UserLockoutStatusResponse> GetUserLockoutStatusAsync(string userId);
        /// <summary>
        /// GetUsersAsync(10, 2) binds here; GetUsersAsync(10) cannot, because pageOffset is
        /// required, and binds to the next overload.
        /// </summary>
        Task<List<UserModel>> GetUsersAsync(int pageSize, int pageOffset, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null);
        Task<List<UserModel>> GetUsersAsync(int pageSize = 10, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null);
        /// <summary>
        /// A bool first argument, as in GetUsersAsync(true), selects this overload.
        /// </summary>
        Task<List<UserModel>> GetUsersAsync(bool exactSearch, int pageSize = 10, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null);
        Task<List<UserModel>> GetUsersByClaimAsync(string claimType, string claimValue);
        Task<UserListPaginatedResponse> GetUsersPaginatedAsync(int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null);
        Task<List<TokenModel>> GetUserTokensAsync(string userId);
        Task LockUserAsync(string userId);
        /// <summary>
        /// QueryUsersAsync("x", 10, 2) binds here; QueryUsersAsync("x") or QueryUsersAsync("x", 10)
        /// bind to the overload below.
        /// </summary>
        Task<List<UserModel>> QueryUsersAsync(string query, int pageSize, int pageOffset, IEnumerable<Guid> applicationIds = null);
        Task<List<UserModel>> QueryUsersAsync(string query, int pageSize = 10, IEnumerable<Guid> applicationIds = null);
        /// <summary>
        /// Unlike the list overloads, this one defaults its offset to 0.
        /// </summary>
        Task<UserListPaginatedResponse> QueryUsersPaginatedAsync(string query, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null);
        Task<PasswordUpdateResult> ResetPasswordAsync(string userId, string currentPassword, string newPassword);
        Task<PasswordUpdateResult> ResetSecondPasswordAsync(string userId, string currentPassword, string newPassword);
        /// <summary>
        /// The three byte arrays are the raw challenge, certificate and signature.
        /// </summary>
        Task<SignInResult> ResourceOwnerCertificateSignInAsync(byte[] challenge, byte[] certificate, byte[] signature, IEnumerable<string> scopes, string ipAddress = null);
        Task<SignInResult> ResourceOwnerPasswordSignInAsync(string userName, string password, IEnumerable<string> scopes, string ipAddress = null);
        Task<SignInResult> ResourceOwnerTwoDigitButtonsSignInAsync(string userName, string buttonIndexes, string buttonsCombination, IEnumerable<string> scopes, string ipAddress = null);
        /// <summary>
        /// Structured form of the overload above: implementations join the numbers into the same
        /// string form.
        /// </summary>
        Task<SignInResult> ResourceOwnerTwoDigitButtonsSignInAsync(string userName, IEnumerable<int> buttonIndexes, IEnumerable<int[]> buttonsCombination, IEnumerable<string> scopes, string ipAddress = null);
        Task<SignInResult> RefreshTokenAsync(string refreshToken, string ipAddress = null);
        Task RevokeTokenAsync(string userId, string tokenKey);
        /// <summary>
        /// Two overloads instead of one default, so a call with two arguments binds to the shorter
        /// one.
        /// </summary>
        Task SendResetPasswordMessageAsync(string userId, string returnUrl);
        Task SendResetPasswordMessageAsync(string userId, string returnUrl, int? expirationInMinutes);
        Task SendResetSecondPasswordMessageAsync(string userId, string returnUrl);
        Task SendSetPasswordMessageAsync(string userId, string returnUrl, int? expirationInMinutes = null);
        Task<PasswordUpdateResult> SetPasswordAsync(string userId, string newPassword);
        Task<PasswordUpdateResult> SetSecondPasswordAsync(string userId, string newPassword);
        Task UnlockUserAsync(string userId);
        /// <summary>
        /// Name first, then user id; the email and phone updates below take the request first.
        /// </summary>
        Task UpdateNameAsync(string name, string userId);
        Task<ApplicationCreateUserResponse> UpdateUserAsync(string userId, ApplicationCreateUserRequest request);
        Task UpdateUserClaimAsync(string userId, int userClaimId, ClaimModel request);
        Task UpdateUserEmailAsync(UpdateEmailRequest request, string userId);
        Task UpdateUserPhoneAsync(UpdatePhoneRequest request, string userId);
        Task<UserValidateSecondPasswordResponse> ValidateSecondPasswordAsync(string userId, string password);
        /// <summary>
        /// The credentials authenticate the introspection call itself, not the token being checked.
        /// </summary>
        Task<IntrospectionResponse> ValidateTokenAsync(string accessToken, ApiConnectionCredentials credentials);
        Task<UserEmailFactorResponse> SendEmailFactorRequestAsync(string userId, UserEmailFactorRequest request);
        Task<UserEmailFactorVerificationResponse> CheckEmailFactorAsync(string userId, UserEmailFactorVerificationRequest request);
    }
}
