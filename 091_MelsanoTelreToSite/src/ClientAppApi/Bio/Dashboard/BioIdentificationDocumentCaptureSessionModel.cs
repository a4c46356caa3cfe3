/*
 * Dashboard view of an identification document capture session; its two properties fulfill
 * IBioIdentificationDocumentCaptureSessionModel.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioIdentificationDocumentCaptureSessionModel : BioSessionModel, IBioIdentificationDocumentCaptureSessionModel
    {
        public bool? MatchFaceToDocument { get; set; }
        public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
    }
}
