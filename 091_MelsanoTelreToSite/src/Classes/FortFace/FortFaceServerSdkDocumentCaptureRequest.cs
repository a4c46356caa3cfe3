using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The request a single client-side document capture sends to the FortFace SDK API.</summary>
public class FortFaceServerSdkDocumentCaptureRequest : FortFaceSdkRequest {
	/// <summary>The key that uniquely identifies the user in *your* application.</summary>
	public string? ExternalUserId { get; set; }
	/// <summary>The document group id currently registered for the session.</summary>
	public Guid? DocumentGroupId { get; set; }
	/// <summary>The user's biometric session that is assigned to the user's enrollment.</summary>
	public string? ReferenceSessionId { get; set; }
	/// <summary>When true, the document is OCRd on the FortFace server.</summary>
	public bool Ocr { get; set; }
}
