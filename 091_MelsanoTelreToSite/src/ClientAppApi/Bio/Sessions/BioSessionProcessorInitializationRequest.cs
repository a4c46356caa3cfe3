using Api = Melsano.TelreTo.Api;
using System;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions {
	/// <summary>
	/// Request payload for Biometrics session processor INIT endpoint.
	/// </summary>
	public class BioSessionProcessorInitializationRequest {
		/// <summary>
		/// Ticket may be null; the platform is always bound, defaulting to the enum's zero value
		/// when omitted.
		/// </summary>
		public String? Ticket { get; set; }
		public BioSessionProcessorPlatforms Platform { get; set; }
	}
}
