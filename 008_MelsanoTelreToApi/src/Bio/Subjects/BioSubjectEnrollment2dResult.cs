using System;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Subjects {
	/// <summary>
	/// Result of the enrollment of a subject by a 2D face image.
	/// </summary>
	public class BioSubjectEnrollment2dResult {
		/// <summary>
		/// The ID of the subject that was enrolled.
		/// </summary>
		public Guid SubjectId { get; set; }
	}
}
