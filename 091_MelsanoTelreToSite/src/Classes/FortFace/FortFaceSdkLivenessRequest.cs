namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The capture the FortFace SDK posts for a liveness check.</summary>
public class FortFaceSdkLivenessRequest : FortFaceSdkRequest {
}
