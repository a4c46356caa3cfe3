namespace Melsano.TelreTo.Site.Classes.FortFace {

	/// <summary>
	/// Model retrieved by FortFace/SDKLivenessPhoto endpoint to show the result of the liveness check performed by FaceTec Device SDK.
	/// </summary>
	public class FortFaceServerSdkLivenessInfoModel {

		/// <summary>
		/// Status of performed liveness check.
		/// </summary>
		public bool Value { get; set; }

		/// <summary>
		/// Confidence of the status of the liveness check.
		/// </summary>
		public float? Confidence { get; set; }

	}
}
