using Melsano.TelreTo.Api;
namespace Melsano.TelreTo.Site.Classes.FortFace {

	/// <summary>
	/// Sent for a server-side FortFace action. The SDK-facing fields are nullable because not every
	/// action uses them.
	/// </summary>
	public class FortFaceServerHandshakeRequest {

		/// <summary>
		/// Gallery Id used by FaceTec to manage enrolled users.
		/// </summary>
		public string? GalleryId { get; set; }

		/// <summary>
		/// Account name used by FaceTec to manage enrolled users.
		/// </summary>
		public string? AccountName { get; set; }

		/// <summary>
		/// Action to be performed server side for this request.
		/// </summary>
		public FortFaceActions Action { get; set; }

		/// <summary>
		/// Device information request by FaceTec Device SDK.
		/// </summary>
		public string? DeviceRequestInfo { get; set; }

		public string? ExternalTransactionId { get; set; }

	}
}
