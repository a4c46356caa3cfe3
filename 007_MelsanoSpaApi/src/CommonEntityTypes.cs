using Melsano.DataAnnotations;

namespace Melsano.Spa.Api
{
    /// <summary>
    /// Subscription is 1 and the rest follow implicitly, so new members belong at the end.
    /// </summary>
    public enum CommonEntityTypes
    {
        [Code("SUB")]
        Subscription = 1,
        [Code("USR")]
        User,
        [Code("APP")]
        Application,
        [Code("INV")]
        Invite,

        // Members the engine uses, added after the first ones so stored values stay as they were.
        [Code("ADM")]
        Administration,
    }
}
