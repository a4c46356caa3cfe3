/*
 * Holds one optional state string for an auxiliary connection session.
 */
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions {
	public class BioSessionAuxiliaryConnectionSessionModel {
		public String? State { get; set; }
	}
}
