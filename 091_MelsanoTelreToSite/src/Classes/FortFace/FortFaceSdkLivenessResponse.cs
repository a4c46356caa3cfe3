using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The outcome of a liveness capture returned to the FortFace SDK page.</summary>
public class FortFaceSdkLivenessResponse {
	public bool Success { get; set; }
	/// <summary>Set when a face occlusion was detected.</summary>
	public FortFaceFaceOcclusionReasons? FaceOcclusion { get; set; }
}
