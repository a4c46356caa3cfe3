namespace Melsano.TelreTo.Site.Classes.FortFace {

	/// <summary>
	/// Result of the face occlusion check performed by FaceTec Device SDK.
	/// </summary>
	public class FortFaceServerSdkFaceOcclusionModel {

		/// <summary>
		/// The list of all supported Face Occlusion Status values is exposed as <see cref="FortFaceFaceOcclusionStatus"/> enumeration.
		/// </summary>
		public FortFaceFaceOcclusionStatus Status { get; set; }

		/// <summary>
		/// Specifies whether user has a face occlusion or not on the photo captured by FaceTec Device SDK.
		/// </summary>
		public bool? Occlusion { get; set; }

		/// <summary>
		/// Reason for the presence of face occlusion or not detection on photo captured by FaceTec Device SDK. Its valid values are exposed as
		/// <see cref="FortFaceFaceOcclusionReasons"/> enumeration.
		/// </summary>
		public FortFaceFaceOcclusionReasons? Reason { get; set; }

	}
}
