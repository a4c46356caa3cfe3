/*
 * Maps flow action entities to their API action type and counts how many signatures a flow
 * requires. GetSignersCount adds NumberRequiredSignatures for each SignRule, 1 for each Signer and
 * 0 for anything else. For example, a SignRule needing 2, plus two Signers and one Approver, gives
 * 4, and a null sequence gives 0.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities.Extensions;

/// <summary>
/// Extension methods for FlowAction entity.
/// </summary>
public static class FlowActionExtensions
{
    /// <summary>
    /// Retrieves the type of flow action based on the type of the action object.
    /// </summary>
    /// <param name="flowAction">The flow action.</param>
    /// <returns></returns>
    public static FlowActionType GetActionType(this FlowAction flowAction)
    {
        // Arms are tried from top to bottom. Anything that matches none of the first three,
        // including null, falls to the discard and is reported as Signer.
        return flowAction switch
        {
            SignRule => FlowActionType.SignRule,
            ApproverRule => FlowActionType.ApproverRule,
            Approver => FlowActionType.Approver,
            _ => FlowActionType.Signer
        };
    }

    /// <summary>
    /// Gets the total number of signers based on the sum of the NumberRequiredSignatures of each SignRule type action.
    /// </summary>
    /// <param name="flowActions">The flow actions.</param>
    /// <returns></returns>
    public static int GetSignersCount(this IEnumerable<FlowAction> flowActions)
        => flowActions is not null 
            ? flowActions.Sum(action => action switch
            {
                SignRule sr => sr.NumberRequiredSignatures,
                Signer => 1,
                _ => 0
            })
            : 0;
}
