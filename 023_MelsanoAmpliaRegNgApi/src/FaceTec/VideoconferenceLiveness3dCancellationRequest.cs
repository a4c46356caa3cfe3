/*
 * Carries a State and an ErrorCode for videoconference liveness cancellation; neither field is
 * required.
 */
namespace Melsano.AmpliaRegNg.Api.FaceTec;

public class VideoconferenceLiveness3dCancellationRequest
{
    public string State { get; set; }
    public string ErrorCode { get; set; }
}
