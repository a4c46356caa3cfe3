/*
 * Describes a template recipient by adding an id, a recipient type, one user and a list of
 * sign-rule users to the flow action creation fields.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Templates
{
    public class TemplateRecipientModel : FlowActionCreateBaseModel
    {
        public Guid? Id { get; set; }

        public TemplateRecipientTypes RecipientType { get; set; }

        public RecipientUserModel User { get; set; }

        public List<RecipientUserModel> SignRuleUsers { get; set; }

        /// <summary>
        /// Stays false when the input leaves this property out.
        /// </summary>
        public bool PerformActionAfterCapture { get; set; } = false;
    }
}
