/*
 * Groups audit-trail events with the agent that confirmed them and reports whether any of that
 * data is anonymized.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class AuditTrailModel
{
    public List<AuditTrailEventModel> Events { get; set; }
    public AuditTrailAgentModel ConfirmationAgent { get; set; }
    
    /// <summary>
    /// Throws if Events is null; a null confirmation agent counts as not anonymized.
    /// </summary>
    public bool HasAnonymizedData => 
        Events.Any(e => e.IsAgentAnonymized)
        || (ConfirmationAgent?.IsAnonymized ?? false);
}
