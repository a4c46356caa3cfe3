/*
 * Describes a flow edit as separate added, edited and deleted lists for flow actions and for
 * observers, with deletions given by identifier only.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentFlowEditRequest
    {
        /// <summary>
        /// Every list starts empty, so a JSON body that omits one leaves it empty instead of null.
        /// </summary>
        public List<FlowActionCreateModel> AddedFlowActions { get; set; } = new List<FlowActionCreateModel>();

        public List<FlowActionEditModel> EditedFlowActions { get; set; } = new List<FlowActionEditModel>();

        public List<Guid> DeletedFlowActionIds { get; set; } = new List<Guid>();

        public List<ObserverCreateModel> AddedObservers { get; set; } = new List<ObserverCreateModel>();

        public List<ObserverEditModel> EditedObservers { get; set; } = new List<ObserverEditModel>();

        public List<Guid> DeletedObserverIds { get; set; } = new List<Guid>();
    }
}
