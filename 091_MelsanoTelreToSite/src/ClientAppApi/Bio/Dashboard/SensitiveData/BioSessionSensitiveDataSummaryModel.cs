/*
 * Pairs a session's sensitive face and document data; either part may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData {
	public class BioSessionSensitiveDataSummaryModel {

		public BioSensitiveFaceDataModel? Face { get; set; }
		public BioSensitiveIdentificationDocumentDataModel? Document { get; set; }
	}
}
