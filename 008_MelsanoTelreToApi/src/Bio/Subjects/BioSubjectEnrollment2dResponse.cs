using System.Net.Http;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Subjects {
	/// <summary>
	/// Response of the /bio/subjects/enrollments/2d service.
	/// </summary>
	public class BioSubjectEnrollment2dResponse : FailableResponse<BioSubjectEnrollment2dFailures, BioSubjectEnrollment2dResult> {
	}
}

namespace Melsano.TelreTo.Api {
	/// <summary>
	/// Failures of the enrollment of a subject by a 2D face image.
	/// </summary>
	public enum BioSubjectEnrollment2dFailures {
		/// <summary>
		/// Reported when no face of sufficient quality is found in the image; the value starts at
		/// 1, leaving 0 as the enum default, which names no failure.
		/// </summary>
		FaceNotFoundWithSufficientQuality = 1,
	}
}
