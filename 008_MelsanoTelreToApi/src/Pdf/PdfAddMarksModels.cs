using System.Collections.Generic;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.PadesSignature;

namespace Melsano.TelreTo.Api.Pdf {

	/// <summary>
	/// Marks to add to a PDF file, placed in the given measurement units and page optimization.
	/// </summary>
	public class PdfAddMarksRequest {
		public FileModel File { get; set; }
		public List<PdfMarkModel> Marks { get; set; }
		public PadesMeasurementUnits? MeasurementUnits { get; set; }
		public PadesPageOptimizationModel PageOptimization { get; set; }
		public bool AbortIfSigned { get; set; }
		public bool PreserveSignaturesVisualRepresentation { get; set; }
		public bool ForceBlobResult { get; set; }
	}

	public class PdfAddMarksResponse {
		public FileModel File { get; set; }
	}
}
