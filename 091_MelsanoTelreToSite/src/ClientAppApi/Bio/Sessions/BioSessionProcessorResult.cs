/*
 * Mutable result holder carrying a single completion ticket string, null until assigned.
 */
namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions;

public class BioSessionProcessorResult {

    public string CompleteTicket { get; set; }
}
