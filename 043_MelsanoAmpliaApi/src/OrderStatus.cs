using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Pending is zero, so a new or unset order reads as Pending.
    /// </summary>
    public enum OrderStatus
    {
        Pending = 0,
        Locked = 1,
        Issued = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("Issued")] Finished = Issued,
        [Code("Locked")] Processing = Locked,
        [Code("Pending")] WaitingProcess = Pending,
    }
}
