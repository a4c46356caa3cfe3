namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>Removes a back-office enrollment.</summary>
public class FortFaceServerBackofficeEnrollDeleteRequest {
	public string? ExternalUserId { get; set; }
}
