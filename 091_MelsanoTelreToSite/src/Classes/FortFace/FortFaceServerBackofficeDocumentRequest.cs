namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>A document image matched against an enrolled user's face.</summary>
public class FortFaceServerBackofficeDocumentRequest {
	public string? ExternalUserId { get; set; }
	public byte[]? ImgData { get; set; }
}
