using System;
using System.Linq;
using System.Security.Claims;
using Melsano.Psc.Api;
using OpenIddict.Abstractions;

namespace Melsano.Psc.Site.Classes
{
    /// <summary>
    /// Wrapper class around <see cref="ClaimsPrincipal"/> for usage when authorizing signature actions such as
    /// SignHash, VerifyBioFacial, GetBioFacialPhoto, etc (basically any action that needs authorization from
    /// certificate or person).
    /// </summary>
    /// <para>
    /// <strong>Important:</strong> Constructor sets properties to <c>null</c> when the claims are not present.
    /// </para>
    public class SignatureAuthorizationClaims
    {
        public Scopes Scope { get; set; }

        public Guid? CertificateId { get; set; }

        public string TokenId { get; set; }

        public string ManagedCertificateSession { get; set; }

        /// <summary>
        /// Only SignSingleHash limits the authorization to one signature.
        /// </summary>
        public bool EnsureSingleSignature => Scope == Scopes.SignSingleHash;

        /// <summary>
        /// SignManyDocuments can sign but is not in this list, so its token is kept after use.
        /// </summary>
        public bool ShouldRevokeTokenAfterUse => Scope is Scopes.SignSingleHash or Scopes.SignMultipleHash;

        /// <summary>
        /// Any scope outside these three yields false, even when a certificate is present.
        /// </summary>
        public bool CanSign => Scope is Scopes.SignSingleHash or Scopes.SignMultipleHash or Scopes.SignManyDocuments;

        /// <summary>
        /// Create from ClaimsPrincipal received during authorization.
        /// </summary>
        /// <param name="claimsPrincipal">The claims principal to pick values from.</param>
        public SignatureAuthorizationClaims(ClaimsPrincipal claimsPrincipal)
        {
            Scope = OAuthClaims.GetScope(claimsPrincipal);
            CertificateId = OAuthClaims.GetCertificateId(claimsPrincipal);
            // GetTokenId reads the OpenIddict token identifier claim and gives null when the claim
            // is absent.
            TokenId = claimsPrincipal.GetTokenId();
            ManagedCertificateSession = OAuthClaims.GetManagedCertificateSession(claimsPrincipal);
        }

        /// <summary>
        /// Create with arbitrary values. Certificate ID and session are required, others are optional.
        /// </summary>
        /// <para>
        /// <strong>Note:</strong> Creating this manually requires emission of an authorization token, which will be
        /// processed by the same rules as a common signature authorization.
        /// </para>
        /// <param name="scope">Scope of the autorization, use appropriate for intended action.</param>
        /// <param name="certificateId">ID of the user's certificate to use.</param>
        /// <param name="tokenId">ID of the token that emited the authorization.</param>
        /// <param name="managedCertificateSession">Session ID of the response to managed certificate request.</param>
        /// <para>
        /// <strong>Note:</strong> <paramref name="managedCertificateSession"/> is not optional when using certificates
        /// managed on the server.
        /// </para>
        public SignatureAuthorizationClaims(
            Guid certificateId,
            string managedCertificateSession,
            Scopes scope = Scopes.SignMultipleHash,
            string tokenId = null
        )
        {
            // With the default scope SignMultipleHash, CanSign and ShouldRevokeTokenAfterUse are
            // true and EnsureSingleSignature is false.
            Scope = scope;
            CertificateId = certificateId;
            TokenId = tokenId;
            ManagedCertificateSession = managedCertificateSession;
        }
    }
}
