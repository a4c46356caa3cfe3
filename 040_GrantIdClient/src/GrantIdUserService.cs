/*
 * Maps each user operation onto one HTTP call. Most members send a relative api/users path, with
 * any body, through GrantIdHttpClient.SendAsync; query strings come from the static Query helper,
 * which UsersQuery feeds for the list endpoints. Sign-ins and refresh build form fields and pass
 * them to RequestTokenAsync, and SignInAsync turns the reply into a SignInResult. GetUserInfoAsync
 * and ValidateTokenAsync make their own HttpClient requests to endpoints under AuthServerUri. Two
 * methods catch GrantIdApiException and turn it into null or a failed result.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using static Grant.Id.Client.GrantIdHttpClient;

namespace Grant.Id.Client
{
    /// <summary>
    /// IGrantIdUserService over the identity service API (api/users) and the authorization server's
    /// token endpoint (resource owner sign-ins).
    /// </summary>
    public class GrantIdUserService : IGrantIdUserService
    {
        /// <summary>
        /// Kept for AuthServerUri and RequestTokenAsync, which the methods that bypass client need.
        /// </summary>
        private readonly IGrantIdSubscription subscription;
        private readonly GrantIdHttpClient client;

        public GrantIdUserService(IGrantIdSubscription subscription)
        {
            this.subscription = subscription;
            // The API client is built from the same subscription, so both request paths use the
            // same server settings.
            client = new GrantIdHttpClient(subscription);
        }

        /// <summary>
        /// Every list endpoint is given the same parameter names in the same order. Overloads
        /// without a page offset pass null for it, and the text-query endpoints pass null for all
        /// claim parameters.
        /// </summary>
        private static string UsersQuery(int pageSize, int? pageOffset, IEnumerable<Guid> applicationIds, string claimType, string claimValue, IEnumerable<string> claimsToReturn, bool? exactSearch = null, string query = null)
            => Query(("q", query), ("pageSize", pageSize), ("pageOffset", pageOffset), ("applicationIds", applicationIds), ("claimType", claimType), ("claimValue", claimValue), ("claimsToReturn", claimsToReturn), ("exactSearch", exactSearch));

        /// <summary>
        /// Bulk lookup is a POST: the request object is the body, while paging and filters travel
        /// in the query string.
        /// </summary>
        public Task<List<UserModel>> BulkLookupUsersAsync(BulkLoookupUsersRequest request, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null) => client.SendAsync<List<UserModel>>(HttpMethod.Post, "api/users/bulk-lookup" + UsersQuery(pageSize, pageOffset, applicationIds, claimType, claimValue, claimsToReturn), request);
        /// <summary>
        /// Same path as CreateUserAsync but with PUT, the create-or-update form.
        /// </summary>
        public Task<ApplicationCreateUserResponse> CreateOrUpdateUserAsync(ApplicationCreateUserRequest request) => client.SendAsync<ApplicationCreateUserResponse>(HttpMethod.Put, "api/users", request);
        public Task<CreateUsersResponse> CreateOrUpdateUsersAsync(IEnumerable<ApplicationCreateUserRequestBatch> request) => client.SendAsync<CreateUsersResponse>(HttpMethod.Put, "api/users/batch", request);
        public Task<ApplicationCreateUserResponse> CreateUserAsync(ApplicationCreateUserRequest request) => client.SendAsync<ApplicationCreateUserResponse>(HttpMethod.Post, "api/users", request);
        public Task CreateUserClaimAsync(string userId, ClaimModel claim) => client.SendAsync(HttpMethod.Post, $"api/users/{userId}/claims", claim);
        public Task DeleteClaimFromUserAsync(string userId, int userClaimId) => client.SendAsync(HttpMethod.Delete, $"api/users/{userId}/claims/{userClaimId}");
        public Task DeleteUserAsync(string userId) => client.SendAsync(HttpMethod.Delete, $"api/users/{userId}");
        public Task<UserGenerateSetPasswordUrlResponse> GenerateSetPasswordUrlAsync(string userId, string returnUrl, int? expirationInMinutes = null) => client.SendAsync<UserGenerateSetPasswordUrlResponse>(HttpMethod.Post, $"api/users/{userId}/set-password-url" + Query(("returnUrl", returnUrl), ("expirationInMinutes", expirationInMinutes)));
        public Task<byte[]> GetChallenge() => client.SendAsync<byte[]>(HttpMethod.Get, "api/users/challenge");
        public Task<UserInfoModel> GetUserAsync(string userId) => client.SendAsync<UserInfoModel>(HttpMethod.Get, $"api/users/{userId}");
        public Task<UserModel> GetUserByIdentifierAsync(string identifier) => client.SendAsync<UserModel>(HttpMethod.Get, "api/users/by-identifier" + Query(("identifier", identifier)));
        public Task<List<UserClaimModel>> GetUserClaimsAsync(string userId) => client.SendAsync<List<UserClaimModel>>(HttpMethod.Get, $"api/users/{userId}/claims");
        public Task<UserLockoutStatusResponse> GetUserLockoutStatusAsync(string userId) => client.SendAsync<UserLockoutStatusResponse>(HttpMethod.Get, $"api/users/{userId}/lockout");
        public Task<List<UserModel>> GetUsersAsync(int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null) => client.SendAsync<List<UserModel>>(HttpMethod.Get, "api/users" + UsersQuery(pageSize, pageOffset, applicationIds, claimType, claimValue, claimsToReturn));
        /// <summary>
        /// Like the overload above, but sends a null page offset instead of a number.
        /// </summary>
        public Task<List<UserModel>> GetUsersAsync(int pageSize = 10, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null) => client.SendAsync<List<UserModel>>(HttpMethod.Get, "api/users" + UsersQuery(pageSize, null, applicationIds, claimType, claimValue, claimsToReturn));
        /// <summary>
        /// Adds exactSearch to the query; the page offset is null, as in the overload above.
        /// </summary>
        public Task<List<UserModel>> GetUsersAsync(bool exactSearch, int pageSize = 10, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null) => client.SendAsync<List<UserModel>>(HttpMethod.Get, "api/users" + UsersQuery(pageSize, null, applicationIds, claimType, claimValue, claimsToReturn, exactSearch));
        /// <summary>
        /// Only the claim pair is sent, with no page size or offset.
        /// </summary>
        public Task<List<UserModel>> GetUsersByClaimAsync(string claimType, string claimValue) => client.SendAsync<List<UserModel>>(HttpMethod.Get, "api/users" + Query(("claimType", claimType), ("claimValue", claimValue)));
        public Task<UserListPaginatedResponse> GetUsersPaginatedAsync(int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null, string claimType = null, string claimValue = null, IEnumerable<string> claimsToReturn = null) => client.SendAsync<UserListPaginatedResponse>(HttpMethod.Get, "api/users/paginated" + UsersQuery(pageSize, pageOffset, applicationIds, claimType, claimValue, claimsToReturn));
        public Task<List<TokenModel>> GetUserTokensAsync(string userId) => client.SendAsync<List<TokenModel>>(HttpMethod.Get, $"api/users/{userId}/tokens");
        public Task LockUserAsync(string userId) => client.SendAsync(HttpMethod.Post, $"api/users/{userId}/lock");
        public Task<List<UserModel>> QueryUsersAsync(string query, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null) => client.SendAsync<List<UserModel>>(HttpMethod.Get, "api/users/query" + UsersQuery(pageSize, pageOffset, applicationIds, null, null, null, null, query));
        public Task<List<UserModel>> QueryUsersAsync(string query, int pageSize = 10, IEnumerable<Guid> applicationIds = null) => client.SendAsync<List<UserModel>>(HttpMethod.Get, "api/users/query" + UsersQuery(pageSize, null, applicationIds, null, null, null, null, query));
        public Task<UserListPaginatedResponse> QueryUsersPaginatedAsync(string query, int pageSize = 10, int pageOffset = 0, IEnumerable<Guid> applicationIds = null) => client.SendAsync<UserListPaginatedResponse>(HttpMethod.Get, "api/users/query/paginated" + UsersQuery(pageSize, pageOffset, applicationIds, null, null, null, null, query));
        /// <summary>
        /// The body is an anonymous object holding both passwords; the Set variants below use POST
        /// and send only the new password.
        /// </summary>
        public Task<PasswordUpdateResult> ResetPasswordAsync(string userId, string currentPassword, string newPassword) => client.SendAsync<PasswordUpdateResult>(HttpMethod.Put, $"api/users/{userId}/password", new { currentPassword, newPassword });
        public Task<PasswordUpdateResult> ResetSecondPasswordAsync(string userId, string currentPassword, string newPassword) => client.SendAsync<PasswordUpdateResult>(HttpMethod.Put, $"api/users/{userId}/second-password", new { currentPassword, newPassword });
        public Task<PasswordUpdateResult> SetPasswordAsync(string userId, string newPassword) => client.SendAsync<PasswordUpdateResult>(HttpMethod.Post, $"api/users/{userId}/password", new { newPassword });
        public Task<PasswordUpdateResult> SetSecondPasswordAsync(string userId, string newPassword) => client.SendAsync<PasswordUpdateResult>(HttpMethod.Post, $"api/users/{userId}/second-password", new { newPassword });
        /// <summary>
        /// The token key is escaped so that characters such as '/' or '?' stay inside this path
        /// segment.
        /// </summary>
        public Task RevokeTokenAsync(string userId, string tokenKey) => client.SendAsync(HttpMethod.Delete, $"api/users/{userId}/tokens/{Uri.EscapeDataString(tokenKey)}");
        /// <summary>
        /// Same request as the overload below, with no expiration parameter value.
        /// </summary>
        public Task SendResetPasswordMessageAsync(string userId, string returnUrl) => SendResetPasswordMessageAsync(userId, returnUrl, null);
        public Task SendResetPasswordMessageAsync(string userId, string returnUrl, int? expirationInMinutes) => client.SendAsync(HttpMethod.Post, $"api/users/{userId}/reset-password-message" + Query(("returnUrl", returnUrl), ("expirationInMinutes", expirationInMinutes)));
        public Task SendResetSecondPasswordMessageAsync(string userId, string returnUrl) => client.SendAsync(HttpMethod.Post, $"api/users/{userId}/reset-second-password-message" + Query(("returnUrl", returnUrl)));
        public Task SendSetPasswordMessageAsync(string userId, string returnUrl, int? expirationInMinutes = null) => client.SendAsync(HttpMethod.Post, $"api/users/{userId}/set-password-message" + Query(("returnUrl", returnUrl), ("expirationInMinutes", expirationInMinutes)));
        public Task UnlockUserAsync(string userId) => client.SendAsync(HttpMethod.Post, $"api/users/{userId}/unlock");
        /// <summary>
        /// Note the argument order: the name comes before the user id, and the two email and phone
        /// updates below also take the request first.
        /// </summary>
        public Task UpdateNameAsync(string name, string userId) => client.SendAsync(HttpMethod.Put, $"api/users/{userId}/name", new { name });
        public Task<ApplicationCreateUserResponse> UpdateUserAsync(string userId, ApplicationCreateUserRequest request) => client.SendAsync<ApplicationCreateUserResponse>(HttpMethod.Put, $"api/users/{userId}", request);
        public Task UpdateUserClaimAsync(string userId, int userClaimId, ClaimModel request) => client.SendAsync(HttpMethod.Put, $"api/users/{userId}/claims/{userClaimId}", request);
        public Task UpdateUserEmailAsync(UpdateEmailRequest request, string userId) => client.SendAsync(HttpMethod.Put, $"api/users/{userId}/email", request);
        public Task UpdateUserPhoneAsync(UpdatePhoneRequest request, string userId) => client.SendAsync(HttpMethod.Put, $"api/users/{userId}/phone", request);
        public Task<UserValidateSecondPasswordResponse> ValidateSecondPasswordAsync(string userId, string password) => client.SendAsync<UserValidateSecondPasswordResponse>(HttpMethod.Post, $"api/users/{userId}/second-password/validate", new { password });
        public Task<UserEmailFactorResponse> SendEmailFactorRequestAsync(string userId, UserEmailFactorRequest request) => client.SendAsync<UserEmailFactorResponse>(HttpMethod.Post, $"api/users/{userId}/email-factor", request);
        public Task<UserEmailFactorVerificationResponse> CheckEmailFactorAsync(string userId, UserEmailFactorVerificationRequest request) => client.SendAsync<UserEmailFactorVerificationResponse>(HttpMethod.Post, $"api/users/{userId}/email-factor/verify", request);

        /// <summary>
        /// The user or else the pending invitation holding the username (api/users/user-or-invitation);
        /// null when neither exists (UserNotFound).
        /// </summary>
        public async Task<UserOrInvitationModel> FindUserOrInvitationByUsernameAsync(string username)
        {
            try
            {
                return await client.SendAsync<UserOrInvitationModel>(HttpMethod.Get, "api/users/user-or-invitation" + Query(("username", username)));
            }
            catch (GrantIdApiException ex) when (ex.Code == Grant.Id.Api.ErrorCode.UserNotFound)
            {
                // Only UserNotFound becomes null; any other API error still propagates to the
                // caller.
                return null;
            }
        }

        /// <summary>
        /// Gives the user holding the e-mail the subject (api/users/subject); a refusal is a failed result.
        /// </summary>
        public async Task<GrantIdResult<bool>> SetSubjectToUserEmailAsync(string email, string subject)
        {
            try
            {
                // Any GrantIdApiException becomes a failed result carrying the exception. Other
                // exceptions, such as network failures, still throw.
                await client.SendAsync(HttpMethod.Put, "api/users/subject", new { email, subject });
                return GrantIdResult.Ok(true);
            }
            catch (GrantIdApiException ex)
            {
                return GrantIdResult.Fail<bool>(ex);
            }
        }

        /// <summary>
        /// The authorization server's userinfo endpoint, called with the user's access token.
        /// </summary>
        public async Task<UserInfoResponse> GetUserInfoAsync(string accessToken)
        {
            // A new HttpClient per call, disposed at the end. The request carries only the user's
            // bearer token and none of the subscription's credentials.
            using var http = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(subscription.AuthServerUri, "connect/userinfo"));
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await http.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // A failure is returned, not thrown. The error text is the response body, or the
                // reason phrase when the body is empty.
                return new UserInfoResponse { Succeeded = false, Error = string.IsNullOrEmpty(content) ? response.ReasonPhrase : content };
            }
            var claims = new List<ClaimModel>();
            // Each top-level JSON property becomes claims named after it:
            // {"sub":"1","role":["a","b"]} gives sub=1, role=a and role=b.
            foreach (var property in JObject.Parse(content).Properties())
            {
                // A non-array value, including a nested object, becomes one claim holding its
                // ToString text.
                var values = property.Value is JArray array ? array.Select(v => v.ToString()) : new[] { property.Value.ToString() };
                claims.AddRange(values.Select(v => new ClaimModel { Name = property.Name, Value = v }));
            }
            return new UserInfoResponse { Succeeded = true, Claims = claims };
        }

        /// <summary>
        /// The authorization server's introspection endpoint, authenticated as the API connection.
        /// </summary>
        public async Task<IntrospectionResponse> ValidateTokenAsync(string accessToken, ApiConnectionCredentials credentials)
        {
            using var http = new HttpClient();
            // The token to check goes as a form field in the POST body.
            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(subscription.AuthServerUri, "connect/introspect"))
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["token"] = accessToken })
            };
            // Basic authentication from ApiName:ApiSecret, UTF-8 encoded and then base64 encoded.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{credentials.ApiName}:{credentials.ApiSecret}")));
            using var response = await http.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // Unlike GetUserInfoAsync, a failed introspection throws the exception built by
                // ToException from the body and reason phrase.
                throw ToException(content, response.ReasonPhrase);
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<IntrospectionResponse>(content);
        }

        public Task<SignInResult> ResourceOwnerPasswordSignInAsync(string userName, string password, IEnumerable<string> scopes, string ipAddress = null)
            => SignInAsync(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = userName, ["password"] = password }, scopes, ipAddress);

        public Task<SignInResult> ResourceOwnerCertificateSignInAsync(byte[] challenge, byte[] certificate, byte[] signature, IEnumerable<string> scopes, string ipAddress = null)
            => SignInAsync(new Dictionary<string, string> { ["grant_type"] = "certificate", ["challenge"] = Convert.ToBase64String(challenge), ["certificate"] = Convert.ToBase64String(certificate), ["signature"] = Convert.ToBase64String(signature) }, scopes, ipAddress);

        public Task<SignInResult> ResourceOwnerTwoDigitButtonsSignInAsync(string userName, string buttonIndexes, string buttonsCombination, IEnumerable<string> scopes, string ipAddress = null)
            => SignInAsync(new Dictionary<string, string> { ["grant_type"] = "two_digit_buttons", ["username"] = userName, ["button_indexes"] = buttonIndexes, ["buttons_combination"] = buttonsCombination }, scopes, ipAddress);

        /// <summary>
        /// Indexes [1, 4] become "1,4"; combinations [[1,2],[3,4]] become "1,2;3,4", with commas
        /// inside a pair and semicolons between pairs.
        /// </summary>
        public Task<SignInResult> ResourceOwnerTwoDigitButtonsSignInAsync(string userName, IEnumerable<int> buttonIndexes, IEnumerable<int[]> buttonsCombination, IEnumerable<string> scopes, string ipAddress = null)
            => ResourceOwnerTwoDigitButtonsSignInAsync(userName, string.Join(",", buttonIndexes), string.Join(";", buttonsCombination.Select(b => string.Join(",", b))), scopes, ipAddress);

        public Task<SignInResult> RefreshTokenAsync(string refreshToken, string ipAddress = null)
            => SignInAsync(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken }, null, ipAddress);

        /// <summary>
        /// Token request; a refused grant answers {"error": ..., "error_description": reason name,
        /// "attempts_left": n}, which becomes a failed SignInResult.
        /// </summary>
        private async Task<SignInResult> SignInAsync(Dictionary<string, string> fields, IEnumerable<string> scopes, string ipAddress)
        {
            // Scopes are joined by spaces: ["openid", "profile"] gives "openid profile". An empty
            // list still adds an empty scope field; only null omits it.
            if (scopes != null)
            {
                fields["scope"] = string.Join(" ", scopes);
            }
            if (ipAddress != null)
            {
                fields["ip_address"] = ipAddress;
            }
            // The response is disposed when the method ends, after the content has been read.
            using var response = await RequestTokenAsync(subscription, fields);
            var content = await response.Content.ReadAsStringAsync();
            // Only 400 counts as a refused sign-in, and its body is parsed as the error object.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var error = JObject.Parse(content);
                // A missing or unknown error_description falls back to InvalidUsernameOrPassword,
                // so every 400 reply yields a reason.
                var reason = Enum.TryParse<SignInFailReasons>((string)error["error_description"], out var r) ? r : SignInFailReasons.InvalidUsernameOrPassword;
                // attempts_left is null when the server leaves it out.
                return SignInResult.CreateFail(reason, (int?)error["attempts_left"]);
            }
            // Other non-success codes are not sign-in refusals; they throw.
            if (!response.IsSuccessStatusCode)
            {
                throw ToException(content, response.ReasonPhrase);
            }
            var json = JObject.Parse(content);
            // A missing expires_in becomes 0. The id and refresh tokens are null when absent.
            return SignInResult.CreateSuccess((string)json["access_token"], (string)json["id_token"], (string)json["refresh_token"], (string)json["token_type"], (int?)json["expires_in"] ?? 0);
        }
    }
}
