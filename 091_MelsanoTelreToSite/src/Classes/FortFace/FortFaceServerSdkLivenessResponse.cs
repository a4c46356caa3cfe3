namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace server's sdk/liveness reply.</summary>
public class FortFaceServerSdkLivenessResponse {
	public FortFaceServerApiInfo? Api { get; set; }
	public FortFaceServerSdkInfo? Sdk { get; set; }
	public FortFaceServerSdkLivenessPhotoModel? Photo { get; set; }
	/// <summary>The base64 encoded image the server returns.</summary>
	public string? ImageData { get; set; }
	/// <summary>The hash of ImageData.</summary>
	public byte[]? Hash { get; set; }
}
