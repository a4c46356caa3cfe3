/*
 * Dashboard view of a liveness session with optional document capture settings and failure reason;
 * it implements both the liveness and document capture interfaces, so shared code can read those
 * settings.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioLivenessSessionModel : BioSessionModel, IFaceLivenessSessionModel, IBioIdentificationDocumentCaptureSessionModel
    {
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
        public bool? MatchFaceToDocument { get; set; }
        public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
        public BioLivenessFailures? Failure { get; set; }
    }
}
