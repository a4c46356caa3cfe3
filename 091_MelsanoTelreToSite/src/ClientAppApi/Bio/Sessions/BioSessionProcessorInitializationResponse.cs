/*
 * Reply sent when a bio session processor is initialized: processor and session types, optional
 * face-matching and provider choices, platform preference, the PoolCycle and PingCycle intervals,
 * the MaxPingAge and MaxQrCodeAge limits, and an optional SessionState string.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions {

	public class BioSessionProcessorInitializationResponse {

		public bool SessionEnded { get; set; }
		public BioSessionProcessorTypes Type { get; set; }
		public BioSessionTypes SessionType { get; set; }
		public string TrustedOrigin { get; set; }
		public bool? MatchFaceToDocument { get; set; }
		public FaceLivenessProviders? FaceLivenessProvider { get; set; }
		public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
		public BioSessionPlatformPreferences PlatformPreference { get; set; }
		public TimeSpan PoolCycle { get; set; }
		public TimeSpan PingCycle { get; set; }
		public TimeSpan MaxPingAge { get; set; }
		public TimeSpan MaxQrCodeAge { get; set; }
		public string? SessionState { get; set; }

	}
}
