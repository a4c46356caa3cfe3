using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A saved flow's actions and observers as stored in its JSON blob (written from the converter).
/// </summary>
public class DocumentFlowJson
{
    public string Version { get; set; }
    public bool AreActionsOrdered { get; set; }
    public List<FlowActionCreateModel> FlowActions { get; set; }
    public List<ObserverCreateModel> Observers { get; set; }
}
