/*
 * Adds the agent's display name to the API event model for audit-trail views.
 */
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class AuditTrailEventModel : EventModel
{
    public string AgentName { get; set; }
}
