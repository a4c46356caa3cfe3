/*
 * Stands in for IGrantIdSubscription when Grant ID is disabled: reading any of its five properties
 * or calling GetClientAccessTokenAsync throws a new GrantIdDisabledException, so even a
 * HasClientCredentials check fails.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Grant.Id.Client.AspNetCore
{
    public class DisabledGrantIdSubscription : IGrantIdSubscription
    {
        public Uri AuthServerUri => throw ex();

        public Uri IdentityServiceUri => throw ex();

        public ApplicationCredentials ResourceOwnerPasswordCredentials => throw ex();

        public bool HasClientCredentials => throw ex();

        public CultureInfo Culture => throw ex();

        public Task<string> GetClientAccessTokenAsync()
        {
            throw ex();
        }

        Exception ex()
        {
            return new GrantIdDisabledException();
        }
    }
}
