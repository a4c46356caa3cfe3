/*
 * Returns an application token and the time it expires.
 */
using System;

namespace Melsano.Spa.Api.PublicKeyAuthentication
{
    public class CompletePublicKeyAuthenticationResponse
    {
        public string AppToken { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }
}
