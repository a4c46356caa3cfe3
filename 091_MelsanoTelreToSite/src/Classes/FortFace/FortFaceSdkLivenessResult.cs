using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>A processed FortFace SDK liveness capture: the SDK reply, the attempt and, when asked for and live, the captured face.</summary>
public class FortFaceSdkLivenessResult {
	public FortFaceSdkLivenessResponse? Response { get; set; }
	public LoadedFaceReference? CapturedFace { get; set; }
	public FortFaceSession? Session { get; set; }
}
