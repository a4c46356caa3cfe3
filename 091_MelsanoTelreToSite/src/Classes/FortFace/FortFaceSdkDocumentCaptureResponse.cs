using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The outcome of a document-side capture recorded in a FortFace SDK session.</summary>
public class FortFaceSdkDocumentCaptureResponse {
	/// <summary>
	/// Set when the whole bio session failed, apart from this capture's own success.
	/// </summary>
	public bool BioSessionFailed { get; set; }
	public bool Success { get; set; }
	/// <summary>
	/// True once both the front and back sides are captured.
	/// </summary>
	public bool Complete { get; set; }
	public IdentificationDocumentSides? DocumentSide { get; set; }
}
