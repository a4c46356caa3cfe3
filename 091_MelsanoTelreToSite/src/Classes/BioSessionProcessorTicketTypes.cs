namespace Melsano.TelreTo.Site.Classes {

	/// <summary>
	/// Types of session processor tickets.
	/// </summary>
	public enum BioSessionProcessorTicketTypes {
		/// <summary>
		/// These values are written as a single byte inside stored tickets, so they must not be
		/// renumbered.
		/// </summary>
		WidgetProcessorTicket = 1,
		AuxiliaryProcessorTicket = 2,
	}
}
