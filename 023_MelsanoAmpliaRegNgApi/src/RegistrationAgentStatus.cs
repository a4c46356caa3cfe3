using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Starts at 0, so an unset status reads as Enabled, code ENE.
    /// </summary>
    public enum RegistrationAgentStatus
    {
        [Code("ENE")]
        Enabled = 0,
        [Code("DIS")]
        Disabled = 1,
        [Code("PEN")]
        Pending = 2,
        [Code("SUS")]
        Suspended = 3,
        [Code("CAN")]
        Canceled = 4,
        [Code("REGPEN")]
        RegulationPending = 5,
        // Members the site (006) uses.
        // An approved agent is an enabled one: approval sets Enabled (or PendingRegulatoryApproval).
        [Code("ENE")] Approved = Enabled,
        [Code("PRA")] PendingRegulatoryApproval = 7,
        [Code("PV")] PendingValidation = 8,
        [Code("REMOVE")] Removed = 9,
        [Code("VALIDA")] Validating = 10,
        [Code("WAITIN")] Waiting = 11,
    }
}
