/*
 * Summary view of a registration agent: Id, user, role flags, registration authority, service
 * place, creation time, status, contact, fraud prevention setting, and the actions the caller may
 * take on it. RegistrationAgentModel extends it with full detail.
 */
using Addresses = Melsano.AmpliaRegNg.Api.Addresses;
using Authorities = Melsano.AmpliaRegNg.Api.Authorities;
using Contact = Melsano.AmpliaRegNg.Api.Contact;
using ServicePlaces = Melsano.AmpliaRegNg.Api.ServicePlaces;
using System;
using Users = Melsano.AmpliaRegNg.Api.Users;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentInfo
    {
        public Guid Id { get; set; }

        public Users.UserDisplayModel User { get; set; }

        public bool IsConfirmationAgent { get; set; }

        public bool IsValidationAgent { get; set; }

        public Authorities.AuthoritySummary RegistrationAuthority { get; set; }

        public ServicePlaces.ServicePlaceSummary ServicePlace { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public RegistrationAgentStatus Status { get; set; }

        /// <summary>
        /// Each flag in RegistrationAgentPermissions marks one action as allowed or not for this
        /// agent.
        /// </summary>
        public RegistrationAgentPermissions Permissions { get; set; }

        public Contact.ContactModel Contact { get; set; }

        public bool FraudPrevention { get; set; }

        public bool AllowCertificationAuthorityConfirmation { get; set; }
    }
}
