/*
 * Status of a bio session processor: an optional complete ticket, a failure flag with an optional
 * abort reason, and main and auxiliary last ping ages.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions {

	public class BioSessionProcessorStatusModel {

		public string? CompleteTicket { get; set; }
		public bool SessionFailed { get; set; }
		public Melsano.TelreTo.Api.BioSessionProcessorTypes ProcessorType { get; set; }
		public BioSessionAbortReasons? AbortReason { get; set; }
		public TimeSpan? MainProcessorLastPingAge { get; set; }
		public TimeSpan? AuxiliaryProcessorLastPingAge { get; set; }

	}
}
