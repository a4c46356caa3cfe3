/*
 * Describes a saved document flow in two families of classes. The write side builds up by
 * inheritance: the ordered flag with action and observer lists, then a name, then an optional
 * organization. The read side starts from a summary of id, name, dates and creator. A details
 * model then adds the same three flow members, since its base is the summary rather than the
 * write-side class.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;

namespace Melsano.Signer.Api.DocumentFlows
{
    /// <summary>
    /// A saved flow (actions and observers) that new documents can reuse (written from the site's
    /// flow service, controller and converter).
    /// </summary>
    public class DocumentFlowInformation
    {
        public bool AreActionsOrdered { get; set; }
        public List<FlowActionCreateModel> FlowActions { get; set; }
        public List<ObserverCreateModel> Observers { get; set; }
    }

    public class DocumentFlowData : DocumentFlowInformation
    {
        public string Name { get; set; }
    }

    public class DocumentFlowCreateRequest : DocumentFlowData
    {
        /// <summary>
        /// Nullable, so a request can leave the organization unset.
        /// </summary>
        public Guid? OrganizationId { get; set; }
    }

    public class DocumentFlowModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }
        public CreatorModel CreatedBy { get; set; }
    }

    public class DocumentFlowDetailsModel : DocumentFlowModel
    {
        public DocumentFlowDetailsModel()
        {
        }

        /// <summary>
        /// Copies the five summary fields from an existing summary. AreActionsOrdered stays false
        /// and both lists stay null until the caller sets them.
        /// </summary>
        public DocumentFlowDetailsModel(DocumentFlowModel model)
        {
            Id = model.Id;
            Name = model.Name;
            CreationDate = model.CreationDate;
            UpdateDate = model.UpdateDate;
            CreatedBy = model.CreatedBy;
        }

        /// <summary>
        /// Mirrors the three members of DocumentFlowInformation rather than inheriting them, so
        /// moving values between the two needs explicit assignment.
        /// </summary>
        public bool AreActionsOrdered { get; set; }
        public List<FlowActionCreateModel> FlowActions { get; set; }
        public List<ObserverCreateModel> Observers { get; set; }
    }
}
