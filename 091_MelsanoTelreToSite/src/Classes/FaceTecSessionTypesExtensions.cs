/*
 * Derives what a FaceTec session type implies: whether it includes 3D liveness or an ID scan, its
 * bio session type, its liveness, authentication and identification document providers, whether a
 * face is matched to the document, and its transaction type. Each method is an independent switch.
 * The provider lookups return null for types they don't name, while the bio session and
 * transaction type lookups throw.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceTecSessionTypesExtensions
{
    /// <summary>
    /// Photo3d3d and PkiLiveness3d also count as 3D liveness, not only Liveness3d.
    /// </summary>
    public static bool HasLiveness3d(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.Liveness3d => true,
            FaceTecSessionTypes.Photo3d3d => true,
            FaceTecSessionTypes.PkiLiveness3d => true,
            _ => false
        };
    }

    /// <summary>
    /// True for both ID scan session types; every liveness type returns false.
    /// </summary>
    public static bool HasIdScan(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.IdScan => true,
            FaceTecSessionTypes.PkiIdScan => true,
            _ => false
        };
    }

    /// <summary>
    /// Liveness3d maps to the liveness-and-document bio session, while PkiLiveness3d and Photo3d3d
    /// map to plain FaceSdk. Both ID scan types map to document-only, and unlisted types throw.
    /// </summary>
    public static BioSessionTypes GetImplicitBioSessionType(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.Liveness3d => BioSessionTypes.FaceSdk3dLivenessAndDocument,
            FaceTecSessionTypes.PkiLiveness3d => BioSessionTypes.FaceSdk,
            FaceTecSessionTypes.IdScan => BioSessionTypes.FaceSdkDocumentOnly,
            FaceTecSessionTypes.Photo3d3d => BioSessionTypes.FaceSdk,
            FaceTecSessionTypes.PkiIdScan => BioSessionTypes.FaceSdkDocumentOnly,
            _ => throw new NotImplementedException(),
        };
    }

    /// <summary>
    /// The three liveness session types imply FaceTec as liveness provider; ID scan types yield
    /// null.
    /// </summary>
    public static FaceLivenessProviders? GetImplicitFaceLivenessProvider(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.Liveness3d => FaceLivenessProviders.FaceTec,
            FaceTecSessionTypes.PkiLiveness3d => FaceLivenessProviders.FaceTec,
            FaceTecSessionTypes.Photo3d3d => FaceLivenessProviders.FaceTec,
            _ => null,
        };
    }

    /// <summary>
    /// Only PkiLiveness3d (PKI) and Photo3d3d (FaceTec) imply an authentication provider.
    /// Liveness3d yields null even though it has 3D liveness.
    /// </summary>
    public static FaceAuthenticationProviders? GetImplicitFaceAuthenticationProvider(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.PkiLiveness3d => FaceAuthenticationProviders.Pki,
            FaceTecSessionTypes.Photo3d3d => FaceAuthenticationProviders.FaceTec,
            _ => null,
        };
    }

    /// <summary>
    /// Matches HasIdScan: both ID scan types imply FaceTec as the document provider, and all other
    /// types get null.
    /// </summary>
    public static IdentificationDocumentProviders? GetImplicitIdentificationDocumentProvider(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.IdScan => IdentificationDocumentProviders.FaceTec,
            FaceTecSessionTypes.PkiIdScan => IdentificationDocumentProviders.FaceTec,
            _ => null,
        };
    }

    /// <summary>
    /// True only for PkiIdScan, the session type produced by the ID-scan-then-3D-to-2D-match SDK
    /// action.
    /// </summary>
    public static bool GetMatchFaceToDocument(this FaceTecSessionTypes sessionType) {
        return sessionType == FaceTecSessionTypes.PkiIdScan;
    }

    /// <summary>
    /// Liveness3d and PkiLiveness3d share one transaction type.
    /// ConsumesFaceTecLiveness3dMonthlyUser also counts the Photo3d3d type as using that monthly
    /// user.
    /// </summary>
    public static TransactionTypesV2 GetTransactionType(this FaceTecSessionTypes sessionType) {
        return sessionType switch {
            FaceTecSessionTypes.Liveness3d => TransactionTypesV2.FaceTecLiveness3dMonthlyUser,
            FaceTecSessionTypes.PkiLiveness3d => TransactionTypesV2.FaceTecLiveness3dMonthlyUser,
            FaceTecSessionTypes.Photo3d3d => TransactionTypesV2.FaceTec3d3dLiveness,
            FaceTecSessionTypes.IdScan => TransactionTypesV2.FaceTecDataIdOcr,
            FaceTecSessionTypes.PkiIdScan => TransactionTypesV2.FaceTecDataIdOcrWithFaceTecMatch,
            _ => throw new NotImplementedException()
        };
    }
}
