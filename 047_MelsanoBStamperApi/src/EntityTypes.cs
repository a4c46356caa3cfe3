using Melsano.DataAnnotations;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Maps to the EntityTypes entity in the DBC
    /// </summary>
    public enum EntityTypes
    {
        /// <summary>
        /// Only Subscription is set explicitly; the rest follow as 2 to 5, so insert new members
        /// only at the end.
        /// </summary>
        [Code("SUB")]
        Subscription = 1,
        [Code("USR")]
        User,
        [Code("APP")]
        Application,
        [Code("INV")]
        Invite,
        [Code("TX")]
        Transaction
    }
}
