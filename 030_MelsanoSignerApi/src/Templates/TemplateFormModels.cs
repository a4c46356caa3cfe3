using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Templates
{

    /// <summary>
    /// Values are keyed by template field id. Required rejects only a null dictionary, so an empty
    /// one still passes validation.
    /// </summary>
    public class TemplateCreateFormRequest
    {
        /// <summary>
        /// List of field values to be added to the document from a template
        /// </summary>
        [Required]
        public Dictionary<Guid, TemplateFieldFormData> Values { get; set; }
    }

    /// <summary>
    /// Value is Required, so null, empty and whitespace-only strings fail.
    /// </summary>
    public class TemplateFieldFormData
    {
        /// <summary>
        /// Value of the field to be replaced in the template
        /// </summary>
        [Required]
        public string Value { get; set; }

        /// <summary>
        /// Whether the value should be displayed in the document view. Default is false
        /// </summary>
        public bool Hidden { get; set; } = false;
    }

    /// <summary>
    /// Id is a string here, unlike the Guid ids of the template models.
    /// </summary>
    public class TemplateCreateFormResponse
    {
        public string Id { get; set; }
    }

    public class TemplateFormModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool CanDelete { get; set; }
        public List<TemplateFieldFormModel> Fields { get; set; }
        public FlowActionType? ActionType { get; set; }
    }

    public class TemplateFieldFormModel : TemplateFieldModel
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// Values maps field ids to plain strings, with no Hidden flag as in TemplateCreateFormRequest.
    /// </summary>
    public class TemplateFormSubmitRequest
    {
        public Guid? Key { get; set; }
        public string Id { get; set; }
        public Dictionary<Guid, string> Values { get; set; }
    }

    /// <summary>
    /// DocumentKey and Ticket identify the document created from the submitted form.
    /// </summary>
    public class TemplateFormSubmitResponse
    {
        public string DocumentKey { get; set; }
        public string Ticket { get; set; }
    }
}
