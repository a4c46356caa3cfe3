/*
 * Adds an optional face capture provider to the common session start request.
 */
namespace Melsano.TelreTo.Api.Bio.Sessions
{
    public class StartBioIdentificationSessionRequest : StartBioSessionRequest
    {
        public FaceCaptureProviders? FaceCaptureProvider { get; set; }
    }
}
