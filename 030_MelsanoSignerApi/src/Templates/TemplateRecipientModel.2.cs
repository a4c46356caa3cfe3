/*
 * Template recipient: the fields inherited from FlowActionCreateBaseModel plus an optional Id, a
 * recipient type, a user, sign-rule users and a flag to act after capture.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Templates {
    public class TemplateRecipientModel : FlowActionCreateBaseModel {
        public Guid? Id { get; set; }
        public TemplateRecipientTypes RecipientType { get; set; }
        public RecipientUserModel User { get; set; }
        public List<RecipientUserModel> SignRuleUsers { get; set; }
        public bool PerformActionAfterCapture { get; set; }
    }
}
