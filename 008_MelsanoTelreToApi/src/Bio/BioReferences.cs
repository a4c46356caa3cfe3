using System;

namespace Melsano.TelreTo.Api.Bio {

	/// <summary>
	/// Names a subject by Id or by Identifier; Id wins when both are filled.
	/// </summary>
	public class BioSubjectReference {
		public Guid? Id { get; set; }
		public string Identifier { get; set; }
	}

	/// <summary>
	/// A face given directly (File), by a subject's face id, or by a subject's current face.
	/// </summary>
	public class FaceImageReference {
		public BlobModel File { get; set; }
		public Guid? SubjectFaceId { get; set; }
		public BioSubjectReference Subject { get; set; }
	}

	/// <summary>
	/// An identification document given directly (File) or by its id.
	/// </summary>
	public class IdentificationDocumentReference {
		public Guid? IdentificationDocumentId { get; set; }
		public BlobModel File { get; set; }
		/// <summary>
		/// The current identification document of a subject.
		/// </summary>
		public BioSubjectReference Subject { get; set; }
	}
}
