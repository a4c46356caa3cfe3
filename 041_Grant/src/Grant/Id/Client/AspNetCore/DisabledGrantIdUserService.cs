/*
 * Stands in for the user service when the Grant ID integration is switched off, so code that
 * depends on IGrantIdUserService can still be built by the container. Every member, from user
 * lookups and claim edits to password changes, sign-ins and token checks, throws a
 * GrantIdDisabledException made by the private ex helper. None of the methods is async, so the
 * exception surfaces at the call itself, before any Task exists, and no argument is ever read or
 * validated. AddGrantId registers it per scope and picks it when GrantIdOptions.Enabled is false.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Grant.Id.Client.AspNetCore
{
    /// <summary>
    /// Has no fields and no constructor parameters, so each scope gets a fresh, empty instance that
    /// depends on no other service.
    /// </summary>
    public class DisabledGrantIdUserService : IGrantIdUserService
    {
        /// <summary>
        /// The paging and filter defaults (10 items, offset 0, null filters) play no part here; any
        /// combination, including a null request, throws the same way.
        /// </summary>
        public Task<List<UserModel>> BulkLookupUsersAsync(BulkLoookupUsersRequest request, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null)
        {
            throw ex();
        }

        public Task<ApplicationCreateUserResponse> CreateOrUpdateUserAsync(ApplicationCreateUserRequest request)
        {
            throw ex();
        }

        public Task<CreateUsersResponse> CreateOrUpdateUsersAsync(IEnumerable<ApplicationCreateUserRequestBatch> request)
        {
            throw ex();
        }

        public Task<ApplicationCreateUserResponse> CreateUserAsync(ApplicationCreateUserRequest request)
        {
            throw ex();
        }

        public Task CreateUserClaimAsync(string userId, ClaimModel claim)
        {
            throw ex();
        }

        public Task DeleteClaimFromUserAsync(string userId, int userClaimId)
        {
            throw ex();
        }

        public Task DeleteUserAsync(string userId)
        {
            throw ex();
        }

        /// <summary>
        /// expirationInMinutes defaults to null; neither null nor any number changes the outcome,
        /// since the call throws before any argument is used.
        /// </summary>
        public Task<UserGenerateSetPasswordUrlResponse> GenerateSetPasswordUrlAsync(string userId, string returnUrl, int? expirationInMinutes = null)
        {
            throw ex();
        }

        /// <summary>
        /// Returns no bytes at all: the caller gets the exception instead of an empty or null
        /// array, so a null check on the result is never reached.
        /// </summary>
        public Task<byte[]> GetChallenge()
        {
            throw ex();
        }

        public Task<UserInfoModel> GetUserAsync(string userId)
        {
            throw ex();
        }

        public Task<UserModel> GetUserByIdentifierAsync(string identifier)
        {
            throw ex();
        }

        public Task<List<UserClaimModel>> GetUserClaimsAsync(string userId)
        {
            throw ex();
        }

        public Task<UserInfoResponse> GetUserInfoAsync(string accessToken)
        {
            throw ex();
        }

        public Task<UserLockoutStatusResponse> GetUserLockoutStatusAsync(string userId)
        {
            throw ex();
        }

        /// <summary>
        /// The three GetUsersAsync overloads (with an offset, without one, or with exactSearch)
        /// differ only in signature; each throws before any parameter is used.
        /// </summary>
        public Task<List<UserModel>> GetUsersAsync(int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null)
        {
            throw ex();
        }

        public Task<List<UserModel>> GetUsersAsync(int pageSize = 10, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null)
        {
            throw ex();
        }

        public Task<List<UserModel>> GetUsersAsync(bool exactSearch, int pageSize = 10, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null)
        {
            throw ex();
        }

        public Task<List<UserModel>> GetUsersByClaimAsync(string claimType, string claimValue)
        {
            throw ex();
        }

        public Task<UserListPaginatedResponse> GetUsersPaginatedAsync(int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null)
        {
            throw ex();
        }

        public Task<List<TokenModel>> GetUserTokensAsync(string userId)
        {
            throw ex();
        }

        public Task LockUserAsync(string userId)
        {
            throw ex();
        }

        /// <summary>
        /// Both QueryUsersAsync overloads and QueryUsersPaginatedAsync ignore the query text, so a
        /// null or empty query throws just as a real one does.
        /// </summary>
        public Task<List<UserModel>> QueryUsersAsync(string query, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null)
        {
            throw ex();
        }

        public Task<List<UserModel>> QueryUsersAsync(string query, int pageSize = 10, IEnumerable<Guid> applicationIds = null)
        {
            throw ex();
        }

        public Task<UserListPaginatedResponse> QueryUsersPaginatedAsync(string query, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null)
        {
            throw ex();
        }

        /// <summary>
        /// No PasswordUpdateResult is ever returned, so a caller cannot tell this case apart by
        /// inspecting a result; it has to catch the exception.
        /// </summary>
        public Task<PasswordUpdateResult> ResetPasswordAsync(string userId, string currentPassword, string newPassword)
        {
            throw ex();
        }

        public Task<PasswordUpdateResult> ResetSecondPasswordAsync(string userId, string currentPassword, string newPassword)
        {
            throw ex();
        }

        /// <summary>
        /// None of the sign-in methods produce a SignInResult; the challenge, certificate and
        /// signature arrays are never examined, so null or empty arrays make no difference.
        /// </summary>
        public Task<SignInResult> ResourceOwnerCertificateSignInAsync(byte[] challenge, byte[] certificate, byte[] signature, IEnumerable<string> scopes, string ipAddress = null)
        {
            throw ex();
        }

        public Task<SignInResult> ResourceOwnerPasswordSignInAsync(string userName, string password, IEnumerable<string> scopes, string ipAddress = null)
        {
            throw ex();
        }

        public Task<SignInResult> ResourceOwnerTwoDigitButtonsSignInAsync(string userName, string buttonIndexes, string buttonsCombination, IEnumerable<string> scopes, string ipAddress = null)
        {
            throw ex();
        }

        /// <summary>
        /// This overload takes button indexes and combinations as integer sequences instead of
        /// strings; both forms throw alike.
        /// </summary>
        public Task<SignInResult> ResourceOwnerTwoDigitButtonsSignInAsync(string userName, IEnumerable<int> buttonIndexes, IEnumerable<int[]> buttonsCombination, IEnumerable<string> scopes, string ipAddress = null)
        {
            throw ex();
        }

        public Task RevokeTokenAsync(string userId, string tokenKey)
        {
            throw ex();
        }

        public Task SendResetPasswordMessageAsync(string userId, string returnUrl)
        {
            throw ex();
        }

        /// <summary>
        /// The overload with an explicit expirationInMinutes and the one without it each throw on
        /// their own; neither forwards to the other.
        /// </summary>
        public Task SendResetPasswordMessageAsync(string userId, string returnUrl, int? expirationInMinutes)
        {
            throw ex();
        }

        public Task SendResetSecondPasswordMessageAsync(string userId, string returnUrl)
        {
            throw ex();
        }

        public Task SendSetPasswordMessageAsync(string userId, string returnUrl, int? expirationInMinutes = null)
        {
            throw ex();
        }

        public Task<PasswordUpdateResult> SetPasswordAsync(string userId, string newPassword)
        {
            throw ex();
        }

        public Task<PasswordUpdateResult> SetSecondPasswordAsync(string userId, string newPassword)
        {
            throw ex();
        }

        public Task UnlockUserAsync(string userId)
        {
            throw ex();
        }

        public Task UpdateNameAsync(string name, string userId)
        {
            throw ex();
        }

        public Task<ApplicationCreateUserResponse> UpdateUserAsync(string userId, ApplicationCreateUserRequest request)
        {
            throw ex();
        }

        public Task UpdateUserClaimAsync(string userId, int userClaimId, ClaimModel request)
        {
            throw ex();
        }

        public Task UpdateUserEmailAsync(UpdateEmailRequest request, string userId)
        {
            throw ex();
        }

        public Task UpdateUserPhoneAsync(UpdatePhoneRequest request, string userId)
        {
            throw ex();
        }

        public Task<UserValidateSecondPasswordResponse> ValidateSecondPasswordAsync(string userId, string password)
        {
            throw ex();
        }

        /// <summary>
        /// Token introspection yields no IntrospectionResponse either, and the credentials argument
        /// is never touched, so a null value is not reported separately.
        /// </summary>
        public Task<IntrospectionResponse> ValidateTokenAsync(string accessToken, ApiConnectionCredentials credentials)
        {
            throw ex();
        }

        public Task<UserEmailFactorResponse> SendEmailFactorRequestAsync(string userId, UserEmailFactorRequest request)
        {
            throw ex();
        }

        public Task<UserEmailFactorVerificationResponse> CheckEmailFactorAsync(string userId, UserEmailFactorVerificationRequest request)
        {
            throw ex();
        }

        /// <summary>
        /// Creates a new exception on each call; the throw happens in the calling member, so the
        /// stack trace names that member and not this helper.
        /// </summary>
        Exception ex()
        {
            return new GrantIdDisabledException();
        }

        /// <summary>
        /// Declared after the helper but follows the same rule: refreshing a token throws, whatever
        /// refresh token or IP address is passed.
        /// </summary>
        public Task<SignInResult> RefreshTokenAsync(string refreshToken, string ipAddress = null)
        {
            throw ex();
        }
    }

}
