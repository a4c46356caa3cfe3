namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The SDK capture forwarded to the FortFace server's sdk/liveness endpoint.</summary>
public class FortFaceServerSdkLivenessRequest : FortFaceSdkRequest {
	public string? ExternalTransactionId { get; set; }
	public string? ExternalUserId { get; set; }
	public bool ReturnPhoto { get; set; }
}
