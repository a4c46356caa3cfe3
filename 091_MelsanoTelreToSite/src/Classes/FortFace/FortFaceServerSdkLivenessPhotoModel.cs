namespace Melsano.TelreTo.Site.Classes.FortFace {

	/// <summary>
	/// Models retrieved by FortFace/SDKLivenessPhoto endpoint.
	/// </summary>
	public class FortFaceServerSdkLivenessPhotoModel {

		/// <summary>
		/// Information returned by FaceTec Device SDK regarding a liveness check.
		/// </summary>
		public FortFaceServerSdkLivenessInfoModel? Liveness { get; set; }

		/// <summary>
		/// Information returned by FaceTec Device SDK regarding a face occlusion check.
		/// </summary>
		public FortFaceServerSdkFaceOcclusionModel? FaceOcclusion { get; set; }

	}
}
