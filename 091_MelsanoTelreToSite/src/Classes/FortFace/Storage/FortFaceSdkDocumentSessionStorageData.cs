using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.Storage;

namespace Melsano.TelreTo.Site.Classes.FortFace.Storage;

/// <summary>
/// The data reported for one client-side document capture, persisted on the SDK session.
/// </summary>
public class FortFaceSdkDocumentSessionStorageData : IVersionedJsonStorageData {
	/// <summary>
	/// Bump this when the stored shape changes, so older persisted data can be told apart.
	/// </summary>
	public int GetVersion() => 1;

	public FortFaceServerBackofficeDocumentProviders? Providers { get; set; }
	public FortFaceServerApiInfo? Api { get; set; }

	/// <summary>
	/// Kept separate from the image bytes; both are nullable and may be absent.
	/// </summary>
	public byte[]? Hash { get; set; }

	/// <summary>
	/// Raw image bytes together with their content type.
	/// </summary>
	public byte[]? ImageData { get; set; }
	public string? ImageContentType { get; set; }
}
