namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The provider session the FortFace SDK continues with after the handshake.</summary>
public class FortFaceStartSessionResponse {
	/// <summary>Set when the bio session failed instead of opening another attempt.</summary>
	public bool BioSessionFailed { get; set; }
	public string? SessionId { get; set; }
	public string? SessionKey { get; set; }
}
