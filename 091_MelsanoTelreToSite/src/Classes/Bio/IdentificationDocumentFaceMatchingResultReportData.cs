using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class IdentificationDocumentFaceMatchingResultReportData {
	public BioIdentificationDocumentFaceMatchingSession Session { get; set; } = null!;

	/// <summary>The face image the document was matched against, if available.</summary>
	public BlobModel? FaceImage { get; set; }

	/// <summary>
	/// Lets a report tell an image that is expected but absent apart from one that was never
	/// expected.
	/// </summary>
	public bool FaceImageExpected { get; set; }

	/// <summary>The captured document image, if available.</summary>
	public BlobModel? DocumentImage { get; set; }

	public bool DocumentImageExpected { get; set; }
}
