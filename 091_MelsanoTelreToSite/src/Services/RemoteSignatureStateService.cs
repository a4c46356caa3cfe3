/*
 * Resolves remote signature states from a token or an id, and moves them forward as the remote
 * signer submits a certificate and then a signature. A token is validated first. Depending on its
 * type, it leads either to an authentication state keyed by a certificate thumbprint or to a
 * stored state id. Submitting a certificate attaches it to the state and checks it against any
 * predetermined certificate. For document states, it also regenerates the bytes to sign when
 * needed, and both updates persist through the repository's SaveChangesAsync.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services;

public class RemoteSignatureStateService(
    EntitiesRepository entitiesRepository,
    BlobStorage blobStorage,
    SignatureCompatibilityService signatureCompatibilityService,
    RemoteTokenProvider remoteTokenProvider,
    CertificateAuthenticationService certificateAuthenticationService,
    CertificatesRepository certificatesRepository,
    RequestContext requestContext,
    PkiContext pkiContext)
{

    public async Task<RemoteSignatureState> GetAsync(string token)
    {
        // The token yields a type, a state id and a thumbprint, but each switch branch reads only
        // the value that matches its type.
        remoteTokenProvider.EnsureValidToken(
            token,
            out var tokenType,
            out var remoteSignatureStateId,
            out var authenticationCertificateThumbprint);
        switch (tokenType)
        {
            case RemoteTokenTypes.AuthenticationState:
                return await certificateAuthenticationService.GetOrCreateStateAsync(authenticationCertificateThumbprint);
            case RemoteTokenTypes.RemoteSignatureStateId:
                return await GetAsync(remoteSignatureStateId);
            default:
                throw new NotSupportedException("Unsupported remote token type: " + tokenType);
        }
    }

    public async Task<RemoteSignatureState> GetAsync(Guid id)
    {
        var state = await entitiesRepository.GetRemoteSignatureStateAsync(id);
        // A missing state becomes an ApiException rather than a null result, so callers always
        // receive a non-null state.
        if (state == null) throw new ApiException(ErrorCodesV2.PENDING_SIGNATURE_NOT_FOUND, $"Pending signature not found: {id}");
        return state;
    }

    public async Task SubmitCertificateAsync(RemoteSignatureState state, byte[] certificateContent)
    {
        var certObj = await pkiContext.DecodePKCertificateExternalAsync(certificateContent, true);
        var certificate = await certificatesRepository.GetOrCreateEntityAsync(certObj);
        // A mismatch counts only when a certificate was already set. Example: stored certificate A
        // and submitted certificate B give a mismatch, which is rejected if predetermined and
        // otherwise replaced, forcing the hash to be regenerated.
        var certificateMismatch = state.CertificateId != null && state.CertificateId != certificate.Id;
        if (state.CertificateIsPredetermined && certificateMismatch) throw new ApiException(ErrorCodesV2.WRONG_CERTIFICATE, "Certificate mismatch");
        state.Certificate = certificate;
        if (state is DocumentSignatureState doc)
        {
            // If toSignHash is not set and this is a state created by older TELRETO versions, we have to recompute it again
            // If the certificate mismatched this is a fresh state, we have to recompute it again
            if (state.ToSignHash == null || certificateMismatch)
            {
                await signatureCompatibilityService.GenerateToSignBytesAsync(doc, certObj);
            }
        }
        else if (state is AuthenticationState)
        {
            // No further processing required
        }
        else
        {
            // Only document and authentication states are handled, and any other subtype throws
            // before SaveChangesAsync runs.
            throw new NotSupportedException("Unsupported remote signature state: " + state.GetType().FullName);
        }

        await entitiesRepository.SaveChangesAsync();
    }

    public async Task SetSignatureAsync(RemoteSignatureState state, byte[] signature)
    {
        // The signature bytes are stored as given and saved straight away.
        state.Signature = signature;
        await entitiesRepository.SaveChangesAsync();
    }

}
