/*
 * Form view of a template and its submission. TemplateFormModel lists fields as
 * TemplateFieldFormModel, each a field model with a Value. TemplateFormSubmitRequest sends values
 * keyed by Guid, the type of TemplateFieldModel.Id, and the response returns a DocumentKey and a
 * Ticket.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Templates {
    public class TemplateFormModel {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool CanDelete { get; set; }
        public List<TemplateFieldFormModel> Fields { get; set; }
        public FlowActionType? ActionType { get; set; }
    }

    public class TemplateFieldFormModel : TemplateFieldModel {
        public string Value { get; set; }
    }


    public class TemplateFormSubmitRequest {
        public Guid? Key { get; set; }
        public string Id { get; set; }
        public Dictionary<Guid, string> Values { get; set; }
    }

    public class TemplateFormSubmitResponse {
        public string DocumentKey { get; set; }
        public string Ticket { get; set; }
    }
}
