using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Grant.Id.Client
{
    /// <summary>
    /// Grant.Id Subscription Settings
    /// </summary>
    public interface IGrantIdSubscription
    {
        /// <summary>
        /// The authorization network location.
        /// </summary>
        Uri AuthServerUri { get; }

        /// <summary>
        /// The identity serviec network location.
        /// </summary>
        Uri IdentityServiceUri { get; }

        /// <summary>
        /// The client credentials.
        /// If provided you may not receive a refresh token back.
        /// </summary>
        ApplicationCredentials ResourceOwnerPasswordCredentials { get; }

        /// <summary>
        /// Checks whether client credentials has been set.
        /// </summary>
        bool HasClientCredentials { get; }

        /// <summary>
        /// Gets an access token and caches it.
        /// Refreshes the access token if it is close to expiring.
        /// 
        /// If refresh token is not enabled, client credentials MUST be supplied to get a new access token.
        /// This will not request for a new sign in and will return null on failure.
        /// 
        /// If refresh token is enabled and client credentials are not supplied, then this will request to sign in again
        /// if the cached access + refresh token has expired. To silently refresh the access token, client credentials must
        /// be supplied.
        /// 
        /// Get token validations:
        ///     1) Null
        ///     2) Refresh Client Tokens and Get Client Access Token
        ///         If not, try to Refresh Client Tokens and Get Client Access Token
        /// 
        /// Refresh Client Tokens and Get Client Access Token
        /// Tries to get a new application token if the current one has and will expire, given it has client credentials.
        /// If the current one has not expired yet, it will silently sign in again to try to refresh your token.
        /// This method is not used within in the requests since the application may not have any UI access, and the
        /// application may only be able to communicate with the main Grant.Id server.
        /// </summary>
        Task<string> GetClientAccessTokenAsync();

        /// <summary>
        /// Culture-specific information.
        /// </summary>
        CultureInfo Culture { get; }
    }
}
