namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>A back-office enrollment of a face image under an external user id.</summary>
public class FortFaceServerBackofficeEnrollRequest {
	public string? ExternalUserId { get; set; }
	public byte[]? ImgData { get; set; }
}
