#nullable disable

using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A session for capturing an identification document.
/// </summary>
public class BioIdentificationDocumentCaptureSession : BioSession
{
	/// <summary>
	/// Fixed per subclass, so the session kind follows from the concrete type.
	/// </summary>
	public override BioSessionTypes Type => BioSessionTypes.IdentificationDocumentCapture;
}
