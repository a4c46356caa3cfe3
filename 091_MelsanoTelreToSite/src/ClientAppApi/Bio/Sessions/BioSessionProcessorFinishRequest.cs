using Api = Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions {
	/// <summary>
	/// Request payload for Biometrics session processor FINISH endpoint.
	/// </summary>
	public class BioSessionProcessorFinishRequest {
		/// <summary>
		/// Null when the session finishes normally; set to say why it was aborted.
		/// </summary>
		public BioSessionAbortReasons? AbortReason { get; set; }
	}
}
