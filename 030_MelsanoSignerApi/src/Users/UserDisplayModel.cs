using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Users
{
    public class UserDisplayModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string SocialName { get; set; }

        public string EmailAddress { get; set; }

        public string Phone { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from false and from a chosen language.
        /// </summary>
        public bool? CanViewPrivateAttachments { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }

        public List<UserIdentifierModel> Identifiers { get; set; }
        /// <summary>
        /// Whether the user has access to the organization the autocomplete was asked for (null when not asked).
        /// </summary>
        public bool? HasAccessInOrganization { get; set; }
    }
}
