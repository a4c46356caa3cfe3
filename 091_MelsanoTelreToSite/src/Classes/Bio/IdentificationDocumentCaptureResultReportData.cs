/*
 * Pairs a document capture session with its captured document's report data, which may be null.
 */
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class IdentificationDocumentCaptureResultReportData {
	public BioIdentificationDocumentCaptureSession Session { get; set; } = null!;
	public CapturedDocumentResultReportData? CapturedDocument { get; set; }
}
