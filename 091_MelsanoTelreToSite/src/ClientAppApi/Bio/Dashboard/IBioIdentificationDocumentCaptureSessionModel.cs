/*
 * Shared shape for session models that capture an identification document, with a nullable flag
 * for matching a face to it.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public interface IBioIdentificationDocumentCaptureSessionModel
    {
        bool? MatchFaceToDocument { get; set; }
        IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
    }
}
