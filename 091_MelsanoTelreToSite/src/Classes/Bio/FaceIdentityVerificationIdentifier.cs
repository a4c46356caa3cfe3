using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// A document type and its formatted value, used for face identity verification.
/// </summary>
public class FaceIdentityVerificationIdentifier {
	/// <summary>
	/// The value is kept already formatted for its document type.
	/// </summary>
	public FaceIdentityVerificationDocumentTypes DocumentType { get; set; }
	public string FormattedValue { get; set; } = null!;
}
