using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Registration Agent event types
    /// </summary>
    public enum RegistrationAgentEventTypes
    {
        /// <summary>
        /// The registration agent was created
        /// </summary>
        [Code("CRE")]
        Created = 1,

        /// <summary>
        /// The registration agent was updated
        /// </summary>
        [Code("UPD")]
        Updated = 2,

        /// <summary>
        /// The registration agent was enabled
        /// </summary>
        [Code("ENA")]
        Enabled = 3,

        /// <summary>
        /// The registration agent was disabled
        /// </summary>
        [Code("DIS")]
        Disabled = 4,

        /// <summary>
        /// The registration agent was suspended
        /// </summary>
        [Code("SUS")]
        Suspended = 5,

        /// <summary>
        /// The registration agent was approved
        /// </summary>
        [Code("APP")]
        Approved = 6,

        /// <summary>
        /// The registration agent was canceled
        /// </summary>
        [Code("CAN")]
        Canceled = 7
    }
}
