using Melsano.Signer.Site.Entities;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Defines a Document together with its FlowActions.
    /// <br/>
    /// This type is documented here: <c>melsano-signer-api.html</c>, when that file is built.
    /// </summary>
    public class DocumentFlowActionsDto
    {
        /// <summary>
        /// Gets or sets the document id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the flow actions / observers
        /// </summary>
        public List<FlowAction> FlowActions { get; set; }
    }
}
