using Grant.IdentityModel;

namespace Grant.Id.Client
{
    /// <summary>
    /// Sign in result.
    /// </summary>
    public class SignInResult
    {
        /// <summary>
        /// Successful or not
        /// </summary>
        public bool Succeeded { get; set; }

        /// <summary>
        /// Reason for the sign in fail
        /// </summary>
        public SignInFailReasons? FailReason { get; set; }

        /// <summary>
        /// Whether the user account is locked out
        /// </summary>
        public bool IsLockedOut => FailReason == SignInFailReasons.AccountLocked;

        /// <summary>
        /// Gets the amount of sign in attempts left if locked out is not yet true, in which case it is 0.
        /// </summary>
        public int? AttemptsLeft { get; set; }

        /// <summary>
        /// OAuth2 access token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Suggested cookie key to save access token.
        /// </summary>
        public string AccessTokenKey { get; set; }

        /// <summary>
        /// OpenIdConnect id token.
        /// An identity token is primarily used as authentication information for a UI application
        /// (eg. make API calls with the access token on behalf of the user, and display their name or email address).
        /// You should never send an identity token to an API as an authentication mechanism.
        /// See: http://openid.net/specs/openid-connect-implicit-1_0.html#id_tokenValidation
        /// </summary>
        public string IdentityToken { get; set; }

        /// <summary>
        /// A refresh token is a unique string associated with a client (per user and per server location).
        /// The refresh token is returned from the token endpoint along with an access token.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Suggested cookie key to save refresh token.
        /// </summary>
        public string RefreshTokenKey { get; set; }

        /// <summary>
        /// Token type.
        /// </summary>
        public string TokenType { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds, as a number.
        /// </summary>
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Private so results are built only through CreateSuccess and CreateFail.
        /// </summary>
        private SignInResult()
        {
        }

        internal static SignInResult CreateSuccess(string accessToken, string identityToken, string refreshToken, string tokenType, int expiresIn)
        {
            var result = new SignInResult
            {
                Succeeded = true,
                AccessToken = accessToken,
                IdentityToken = identityToken,
                RefreshToken = refreshToken,
                TokenType = tokenType,
                ExpiresIn = expiresIn
            };

            // Only a 64-character access token gets cookie keys; any other length leaves both key
            // properties null. A null access token throws here.
            if (accessToken.Length == 64)
            {
                // The key is the SHA-256 of the token plus a fixed suffix, so the same token
                // always maps to the same key.
                result.AccessTokenKey = (accessToken + ":reference_token").ToSha256();
                // A missing or empty refresh token leaves RefreshTokenKey null while
                // AccessTokenKey is still set.
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    // Different suffix from the access token key, so equal token strings still
                    // yield different keys.
                    result.RefreshTokenKey = (refreshToken + ":refresh_token").ToSha256();
                }
            }

            return result;
        }

        /// <summary>
        /// FailReason may be null, so a failed result need not carry a reason; IsLockedOut is then
        /// false.
        /// </summary>
        internal static SignInResult CreateFail(SignInFailReasons? failReason, int? attemptsLeft = null)
        {
            // Token fields stay null and ExpiresIn stays 0 on failure.
            return new SignInResult
            {
                Succeeded = false,
                FailReason = failReason,
                AttemptsLeft = attemptsLeft
            };
        }
    }
}
