namespace Melsano.TelreTo.Site.Services.FaceTec;

/// <param name="Success">Based on configured minimum probability set on client side, this returns if the person portrait is okay for face liveness</param>
/// <param name="SelfMatchLevel">Percentage of how good of quality this image is based of alg for pose, blur, lighting, and other factors. The higher the better.</param>
public record ImageQualityCheckResult(bool Success, int SelfMatchLevel);
