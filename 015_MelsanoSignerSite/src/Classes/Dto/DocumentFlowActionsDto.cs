/*
 * Pairs a Guid id with a list of flow action entities.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class DocumentFlowActionsDto
    {
        public Guid Id { get; set; }
        public List<FlowAction> FlowActions { get; set; }
    }
}
