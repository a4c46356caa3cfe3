using System;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.Bio;

public static class IdentificationDocumentProviderResolver {
    /// <summary>
    /// Resolves the effective identification document provider for a bio session. When the authentication captures the
    /// identification document, an <see cref="IdentificationDocumentProviders"/> value is returned: either the one the
    /// client explicitly requested or the default implied by the effective face capture provider. When the authentication
    /// does not capture the identification document, <c>null</c> is returned.
    /// </summary>
    /// <param name="defaultVendor">The effective face capture provider (requested value or the configured default).</param>
    /// <exception cref="ApiException">
    /// Thrown when an identification document provider is requested while the authentication does not capture the
    /// identification document.
    /// </exception>
    public static IdentificationDocumentProviders? Resolve(bool captureIdentificationDocument, IdentificationDocumentProviders? requestedProvider, FaceCaptureProviders defaultVendor) {
        // With no document capture, any explicit provider is an error rather than silently
        // dropped, so a caller never believes a document step will run when it won't.
        if (!captureIdentificationDocument) {
            if (requestedProvider != null) {
                throw new ApiException(ErrorCodesV2.IdentificationDocumentProviderRequiresAuthenticationCaptureIdentificationDocument,
                    "IdentificationDocumentProvider can only be set when CaptureIdentificationDocument is true.");
            }
            return null;
        }

        // An explicit request always wins over the face provider's implied default; this method
        // does not check the pairing, which EnsurePairedWithFaceCaptureProvider does separately.
        return requestedProvider ?? defaultVendor.GetIdentificationDocumentProvider();
    }

    /// <summary>
    /// Ensures an identification document provider can only be paired with its respective face capture provider:
    /// FaceTecIdScan requires FaceTecLiveness3d, while FortFaceSdkDocument requires FortFaceSdkLiveness. Throws an
    /// <see cref="ApiException"/> when the requested face capture provider belongs to the other family.
    /// </summary>
    public static void EnsurePairedWithFaceCaptureProvider(IdentificationDocumentProviders? documentProvider, FaceCaptureProviders faceCaptureProvider) {
        // Each document provider is tied to exactly one face capture provider; a mismatch throws
        // before any session work happens.
        switch (documentProvider) {
            case IdentificationDocumentProviders.FaceTecIdScan:
                if (faceCaptureProvider != FaceCaptureProviders.FaceTecLiveness3d) {
                    throw new ApiException(ErrorCodesV2.FaceTecIdScanIdentificationDocumentProviderRequiresFaceTecLiveness3dFaceCaptureProvider,
                        $"To use {nameof(IdentificationDocumentProviders.FaceTecIdScan)} it is mandatory to use {nameof(FaceCaptureProviders.FaceTecLiveness3d)} face capture provider.");
                }
                break;
            case IdentificationDocumentProviders.FortFaceSdkDocument:
                if (faceCaptureProvider != FaceCaptureProviders.FortFaceSdkLiveness) {
                    throw new ApiException(ErrorCodesV2.FortFaceSdkDocumentIdentificationDocumentProviderRequiresFortFaceSdkLivenessFaceCaptureProvider,
                        $"To use {nameof(IdentificationDocumentProviders.FortFaceSdkDocument)} it is mandatory to use {nameof(FaceCaptureProviders.FortFaceSdkLiveness)} face capture provider.");
                }
                break;
            // No document provider means there is nothing to pair, so any face capture provider is
            // accepted.
            case null:
                break;
            // A newly added document provider lands here and throws until its pairing rule is
            // written.
            default:
                throw new NotImplementedException();
        }
    }
}
