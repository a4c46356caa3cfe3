namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>A face image checked against the identity of a document number.</summary>
public class FortFaceServerBackofficeCaptureRequest {
	public string? ExternalUserId { get; set; }
	public string? Document { get; set; }
	public byte[]? ImgData { get; set; }
}
