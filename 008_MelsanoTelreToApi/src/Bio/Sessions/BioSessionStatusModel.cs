using System;

namespace Melsano.TelreTo.Api.Bio.Sessions {

	public class BioSessionStatusModel {
		public Guid SessionId { get; set; }
		public bool Success { get; set; }
		public bool ResultDataAvailable { get; set; }
	}

	public class FaceLivenessSessionStatusInfo {
		public FaceLivenessProviders Provider { get; set; }
		public int AttemptCount { get; set; }
		public bool Success { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Bio.IdentificationDocuments {

	public class IdentificationDocumentCaptureSessionInfo {
		public bool Success { get; set; }
		public bool MatchedFace { get; set; }
		public int? MatchedFaceLevel { get; set; }
		public bool AcceptedWithWaivedCriteria { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Bio.VideoIdentifications {

	/// <summary>
	/// Status of the recording step of a video identification; the site extends it with the
	/// processed-frame report.
	/// </summary>
	public class VideoIdentificationRecordingInfo {
	}
}
