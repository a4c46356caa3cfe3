/*
 * Classifies flow actions: only SignRule and ApproverRule count as rule actions.
 */
namespace Melsano.Signer.Api
{
    public static class FlowActionTypeExtensions
    {
        public static bool IsRuleAction(this FlowActionType actionType) => actionType == FlowActionType.SignRule || actionType == FlowActionType.ApproverRule;
    }
}
