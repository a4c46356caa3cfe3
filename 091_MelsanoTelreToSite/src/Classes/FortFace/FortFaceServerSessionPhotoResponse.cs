namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>
/// A photo the FortFace server recorded during a session.
/// </summary>
public class FortFaceServerSessionPhotoResponse {
	/// <summary>The URL of the photo.</summary>
	public string? PhotoUrl { get; set; }

	/// <summary>The contents of the photo.</summary>
	public string? Content { get; set; }
}
