/*
 * Values read from or written into a certificate-issue app URI: the endpoint from the base class,
 * an authorization secret, and an optional return URI that stays null when absent.
 */
using System;

namespace Melsano.Amplia.Api.UriQuery
{
    /// <summary>
    /// URI query parameters for certificate issuing:
    /// amplia-{codigoPrestador}://issue?v=1&endpoint={apiEndpoint}&secret={authorizationSecret}[&returnUri={encodedReturnUri}]
    /// </summary>
    public class CertificateIssueQueryParameters : UriQueryParameters
    {
        public string Secret { get; }
        public Uri ReturnUri { get; }

        public CertificateIssueQueryParameters(Uri endpoint, string secret, Uri returnUri = null) : base(endpoint)
        {
            this.Secret = secret;
            this.ReturnUri = returnUri;
        }
    }
}
