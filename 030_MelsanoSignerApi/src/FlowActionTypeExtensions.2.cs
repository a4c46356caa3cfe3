namespace Melsano.Signer.Api
{

    /// <summary>
    /// Extension methods for FlowActionType enum
    /// </summary>
    public static class FlowActionTypeExtensions
    {

        /// <summary>
        /// Checks if the action is a rule action (SignRule or ApproverRule)
        /// </summary>
        /// <param name="actionType">The action type to check. e.g. FlowActionType.SignRule or FlowActionType.ParticipantSigns</param>
        /// <returns>True if the action is a rule action, false otherwise</returns>
        public static bool IsRuleAction(this FlowActionType actionType)
        {
            // Only SignRule and ApproverRule count as rule actions; every other action type,
            // ParticipantSigns included, returns false.
            return actionType == FlowActionType.SignRule || actionType == FlowActionType.ApproverRule;
        }

    }

}
