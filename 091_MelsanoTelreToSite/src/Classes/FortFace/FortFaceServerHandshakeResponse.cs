/*
 * Holds the session id, token and key that the FortFace server returns in its handshake.
 */
namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace server's handshake reply.</summary>
public class FortFaceServerHandshakeResponse {
	public string? SessionId { get; set; }
	public string? SessionToken { get; set; }
	public string? SessionKey { get; set; }
}
