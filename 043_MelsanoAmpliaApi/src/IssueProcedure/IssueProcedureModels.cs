using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// Numbering starts at 1, so zero means no mode.
    /// </summary>
    public enum IssueProcedureConfirmationModes
    {
        Phone = 1,
        Email = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        Push = 3,
        SimpleCode = 4,
        Smart = 5,
    }

    /// <summary>
    /// These are reasons a start attempt is refused. Numbering starts at 1, so zero is not a
    /// failure.
    /// </summary>
    public enum StartIssueProcedureFailures
    {
        OrderLocked = 1,
        OrderDeleted = 2,
        OrderAlreadyFulfilled = 3,
        BadSecret = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        AccessTicketLinkLocked = 5,
        InvalidStatus = 6,
        MissingPhoneNumber = 7,
        OrderExpired = 8,
    }
}
