using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// What a flow edit changed, read from the change tracker before saving: added and deleted flow
/// actions and observers, and each edited one with its original values.
/// </summary>
public class DocumentEventFlowEditedDetails
{
    public List<FlowAction> AddedActions { get; set; }

    public List<Observer> AddedObservers { get; set; }

    public List<FlowAction> DeletedActions { get; set; }

    public List<Observer> DeletedObservers { get; set; }

    /// <summary>
    /// Edited flow action -> the same flow action with its original values.
    /// </summary>
    public Dictionary<FlowAction, FlowAction> EditedActions { get; set; }

    public Dictionary<Observer, Observer> EditedObservers { get; set; }

    public Dictionary<SignRuleUser, SignRuleUser> EditedSignRuleUsers { get; set; }
}
