/*
 * Holds an access token and treats it as expired five minutes before the lifetime the server
 * reported.
 */
using System;

namespace Melsano.Datavalid.Client
{
    internal class BearerToken
    {
        private readonly DateTimeOffset expiration;

        public string Token { get; private set; }

        public bool Valid => DateTimeOffset.Now < expiration;

        public BearerToken(string token, int expiresIn)
        {
            Token = token;
            // With expiresIn 3600 the token counts as valid for 55 minutes, and any value under
            // 300 makes it already expired, so every call renews.
            expiration = DateTimeOffset.Now.AddSeconds(expiresIn).AddMinutes(-5);
        }
    }
}
