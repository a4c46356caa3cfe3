using System.Net.Http;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Subjects {
	/// <summary>
	/// Request object for the /bio/subjects/enrollments/2d service.
	/// </summary>
	public class BioSubjectEnrollment2dRequest {
		/// <summary>
		/// Identifier of the subject.
		/// </summary>
		[Required]
		[MaxLength(200)]
		public string SubjectIdentifier { get; set; }
		/// <summary>
		/// Face image of the subject.
		/// </summary>
		public BlobModel FaceImage { get; set; }
		/// <summary>
		/// Whether to enroll the subject even if he/she is already enrolled.
		/// </summary>
		public bool DangerousOverrideIfAlreadyEnrolled { get; set; }
	}
}
