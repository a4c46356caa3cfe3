using System;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    /// <summary>
    /// Registration Agent event model
    /// </summary>
    public class RegistrationAgentEventModel
    {
        /// <summary>
        /// Event identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// User
        /// </summary>
        public UserDisplayModel User { get; set; }

        /// <summary>
        /// Event reason
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        public RegistrationAgentEventTypes Type { get; set; }

        /// <summary>
        /// Event date
        /// </summary>
        public DateTimeOffset Date { get; set; }
    }
}
