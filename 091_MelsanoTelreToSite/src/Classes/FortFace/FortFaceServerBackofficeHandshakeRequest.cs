namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The handshake of a back-office session, which asks for a number of operations.</summary>
public class FortFaceServerBackofficeHandshakeRequest : FortFaceServerHandshakeRequest {
	public int Quantity { get; set; }
}
