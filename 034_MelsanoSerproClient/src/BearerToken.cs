/*
 * An immutable pair of access token and absolute expiry. SerproAuthenticator replaces whole
 * instances, so a reader never sees one token paired with another token's expiry.
 */
using Melsano.SerproClient;
using System;

namespace Melsano.SerproClient
{
    internal class BearerToken
    {
        public string Token { get; private set; }
        public DateTimeOffset ExpiresOn { get; private set; }

        public BearerToken(string token, DateTimeOffset expiresOn)
        {
            Token = token;
            ExpiresOn = expiresOn;
        }
    }
}
