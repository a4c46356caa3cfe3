/*
 * Holds an audit-trail agent's name, identifier and anonymization flag.
 */
namespace Melsano.AmpliaRegNg.Site.Classes;

public class AuditTrailAgentModel
{
    public string Name { get; set; }
    public string Identifier { get; set; }
    public bool IsAnonymized { get; set; }
}
