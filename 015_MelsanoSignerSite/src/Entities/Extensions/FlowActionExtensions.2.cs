/*
 * Counts how many signatures a set of flow actions requires.
 */
namespace Melsano.Signer.Site.Entities.Extensions
{
    public static class FlowActionExtensions
    {
        public static int GetSignersCount(this IEnumerable<FlowAction> flowActions)
        {
            if (flowActions is null)
            {
                // A null sequence counts as zero signers rather than throwing.
                return 0;
            }

            // For Signer, a SignRule needing 2, and an Approver, the result is 1 + 2 + 0 = 3.
            return flowActions.Sum(action => action switch
            {
                SignRule signRule => signRule.NumberRequiredSignatures,
                Signer => 1,
                _ => 0
            });
        }
    }
}
