using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The outcome of a liveness capture returned to the FortFace SDK page.</summary>
public class FortFaceSdkLivenessResponse {
	/// <summary>Set when the whole bio session failed with this capture.</summary>
	public bool BioSessionFailed { get; set; }
	public bool Success { get; set; }
	/// <summary>Set when a face occlusion was detected.</summary>
	public FortFaceFaceOcclusionReasons? FaceOcclusion { get; set; }
}
