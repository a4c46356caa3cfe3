/*
 * Shared fields for creating or updating a registration agent: service place, role flags, allowed
 * issue modes, confirmation options and Brazil-specific parameters.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    /// <summary>
    /// Extended by CreateRegistrationAgentRequest and UpdateRegistrationAgentRequest, which each
    /// add the contact data they need.
    /// </summary>
    public class BaseRegistrationAgentRequest
    {
        public Guid ServicePlaceId { get; set; }

        public bool IsConfirmationAgent { get; set; }

        public bool IsValidationAgent { get; set; }

        public bool AllowPresentialIssue { get; set; }

        public bool AllowVideoConferenceIssue { get; set; }

        public BrazilRegistrationAgentParams BrazilParams { get; set; }

        public bool ConfirmationAlwaysRequired { get; set; }

        public bool AllowCertificationAuthorityConfirmation { get; set; }

        public bool FraudPrevention { get; set; }
    }
}
